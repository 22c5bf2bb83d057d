namespace SimpleRest.Core
{
    /// <summary>
    /// A request cookie by name and value.
    /// </summary>
    public class Cookie
    {
        public Cookie(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
