// Stand-in for the Windows Phone 8 platform (Silverlight): the controls that the plug-ins build.
// Plain state in properties and child lists; a tap is one public member that raises Click.
using System.Collections.Generic;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
        public Brush Background { get; set; }

        internal override IEnumerable<UIElement> LogicalChildren
        {
            get { return Children; }
        }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Grid : Panel
    {
    }

    public class UserControl : FrameworkElement
    {
        public UIElement Content { get; set; }

        internal override IEnumerable<UIElement> LogicalChildren
        {
            get { return Content == null ? new UIElement[0] : new[] { Content }; }
        }
    }

    public class Button : FrameworkElement
    {
        public object Content { get; set; }
        public event RoutedEventHandler Click;

        // The user taps the button.
        public void Tap()
        {
            Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public Brush Foreground { get; set; }
        public FontWeight FontWeight { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public LineStackingStrategy LineStackingStrategy { get; set; }
    }

    public class ScrollViewer : FrameworkElement
    {
        public object Content { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
    }

    public class ProgressBar : FrameworkElement
    {
        public bool IsIndeterminate { get; set; }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class Popup : FrameworkElement
    {
        internal static readonly List<Popup> Open = new List<Popup>();

        public UIElement Child { get; set; }
        public double VerticalOffset { get; set; }
        public double HorizontalOffset { get; set; }

        public bool IsOpen
        {
            get { return Open.Contains(this); }
            set
            {
                // Opening a popup only lists it for GetOpenPopups and shows nothing, whereas a
                // real Popup shows its Child over the page.
                Open.Remove(this);
                if (value)
                {
                    Open.Add(this);
                }
            }
        }
    }
}
