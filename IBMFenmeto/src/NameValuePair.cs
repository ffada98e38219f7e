namespace IBM.Fenmeto {
  /// <summary>
  /// Holds a mutable pair of name and value strings.
  /// </summary>
  internal class NameValuePair
  {
      private string name = null;
      private string value = null;
      

      internal NameValuePair(string name, string value)
      {
          this.name = name;                
          this.value = value;       
      }

      internal string Name
      {
          get
          {
              return name;
          }
          set
          {
              name = value;
          }
      }

      internal string Value
      {
          get
          {
              // In a getter, value names the field; in the setter below it names the incoming
              // value, so the field there needs the this prefix.
              return value;
          }
          set
          {
              this.value = value;
          }
      }
  
  }
}
