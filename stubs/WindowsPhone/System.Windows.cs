// Stand-in for the Windows Phone 8 platform (Silverlight): System.Windows, the application, its
// page elements and their layout members. Plain state only: nothing is drawn and no text is measured.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
            Resources["PhoneBackgroundBrush"] = new Brush();
            Resources["PhoneForegroundBrush"] = new Brush();
            Resources["TransparentBrush"] = new Brush { Opacity = 0 };
            Resources["PhoneTextTitle2Style"] = new Style();
            Resources["PhoneTextTitle3Style"] = new Style();
        }

        public static Application Current { get; private set; }

        public UIElement RootVisual { get; set; }

        public SilverlightHost Host { get; } = new SilverlightHost();

        public Dictionary<object, object> Resources { get; } = new Dictionary<object, object>();

        // Raised when the app ends; the host that runs the app ends its process here.
        public event EventHandler Exit;

        // Reads a file of the app's folder, as the phone reads one of the app's package.
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string path = Path.Combine(AppContext.BaseDirectory, uriResource.OriginalString.TrimStart('/'));
            return File.Exists(path) ? new StreamResourceInfo(File.OpenRead(path), null) : null;
        }

        public void Terminate()
        {
            Exit?.Invoke(this, EventArgs.Empty);
        }
    }

    public class SilverlightHost
    {
        public Content Content { get; } = new Content();
    }

    // The phone's screen, in its portrait size.
    public class Content
    {
        public double ActualWidth { get; } = 480;
        public double ActualHeight { get; } = 800;
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();

        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextWrapping { NoWrap, Wrap }
    public enum LineStackingStrategy { MaxHeight, BlockLineHeight }

    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height)
        {
            // x and y are dropped, so this Rect keeps only its size, while the real Rect keeps X
            // and Y too.
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class Style
    {
    }

    public struct FontWeight
    {
    }

    public static class FontWeights
    {
        /// <summary>
        /// FontWeight carries no value here, so every weight equals every other, while the real
        /// weights differ.
        /// </summary>
        public static FontWeight ExtraBold { get; } = new FontWeight();
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class UIElement
    {
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double MaxHeight { get; set; } = double.PositiveInfinity;
        public double ActualHeight { get { return RenderSize.Height; } }
        public Size RenderSize { get; private set; }
        public Size DesiredSize { get; private set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public Style Style { get; set; }
        public string Name { get; set; }

        public void Measure(Size availableSize)
        {
            DesiredSize = MeasureOverride(availableSize);
        }

        public void Arrange(Rect finalRect)
        {
            RenderSize = ArrangeOverride(new Size(finalRect.Width, finalRect.Height));
        }

        public void UpdateLayout()
        {
            // Only this element is measured, against its own Width and MaxHeight, whereas the real
            // UpdateLayout brings the whole tree's layout up to date.
            Measure(new Size(double.IsNaN(Width) ? double.PositiveInfinity : Width, MaxHeight));
            Arrange(new Rect(0, 0, DesiredSize.Width, DesiredSize.Height));
        }

        // With no text to measure, an element wants its own set size, or none.
        protected virtual Size MeasureOverride(Size availableSize)
        {
            return new Size(double.IsNaN(Width) ? 0 : Width, double.IsNaN(Height) ? 0 : Height);
        }

        protected virtual Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }

        public object FindName(string name)
        {
            if (Name == name)
            {
                return this;
            }
            foreach (UIElement child in LogicalChildren)
            {
                object found = (child as FrameworkElement)?.FindName(name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        internal virtual IEnumerable<UIElement> LogicalChildren
        {
            get { return new UIElement[0]; }
        }
    }
}

namespace System.Windows.Threading
{
    // The phone's UI thread is the caller's here, so a queued action runs at once.
    public class Dispatcher
    {
        public void BeginInvoke(Action a)
        {
            a();
        }
    }
}

namespace System.Windows.Media
{
    using System.Windows.Controls.Primitives;

    public class Brush
    {
        public double Opacity { get; set; } = 1;
    }

    public static class VisualTreeHelper
    {
        public static IEnumerable<Popup> GetOpenPopups()
        {
            return Popup.Open.ToArray();
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType)
        {
            // contentType is dropped here, while the real class keeps it as ContentType.
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}
