/*
 * Holds one mutable key/value header pair; the empty constructor leaves both null.
 */
namespace SimpleRest.Core {
    public class Header {
        public Header() {

        }

        public Header(string key, string value) {
            Key = key;
            Value = value;
        }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
