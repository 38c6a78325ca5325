namespace Sync.Common.Utils
{
    /// <summary>
    /// A named value, such as a query string parameter or a property of a log message.
    /// </summary>
    public class NameValue
    {
        public NameValue(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }

        public override string ToString()
        {
            return Name + "=" + Value;
        }
    }
}
