using System;
using System.Text;

namespace System.Web.Script.Serialization
{
    /// <summary>
    /// The library's start: writes object graphs as JSON text and reads them back, within the
    /// limits a caller sets.
    /// </summary>
    public class JavaScriptSerializer
    {
        // Ticks of 1970-01-01 00:00 UTC, so that a written \/Date(n)\/ holds milliseconds since then.
        internal const long DatetimeMinTimeTicks = 621355968000000000;

        private int _maxJsonLength = 2097152;
        private int _recursionLimit = 100;

        /// <summary>
        /// The longest JSON text, in chars, that Serialize writes or Deserialize reads.
        /// </summary>
        public int MaxJsonLength
        {
            get
            {
                return _maxJsonLength;
            }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), JsonMessages.InvalidMaxJsonLength);
                }
                _maxJsonLength = value;
            }
        }

        /// <summary>
        /// The deepest nesting allowed, counting the root value as 1.
        /// </summary>
        public int RecursionLimit
        {
            get
            {
                return _recursionLimit;
            }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), JsonMessages.InvalidRecursionLimit);
                }
                _recursionLimit = value;
            }
        }

        public string Serialize(object/*?*/ obj)
        {
            StringBuilder sb = new StringBuilder();
            Serialize(obj, sb);
            return sb.ToString();
        }

        /// <summary>
        /// Appends the JSON text of obj to output; only the text written here counts against
        /// MaxJsonLength.
        /// </summary>
        public void Serialize(object/*?*/ obj, StringBuilder output)
        {
            int start = output.Length;
            new JsonObjectWriter(RecursionLimit).SerializeValue(obj, output, 0, null);
            if (output.Length - start > MaxJsonLength)
            {
                throw new InvalidOperationException(JsonMessages.MaxJsonLengthExceeded);
            }
        }

        /// <summary>
        /// Reads JSON text into dictionaries, object arrays and primitives.
        /// </summary>
        public object/*?*/ DeserializeObject(string input)
        {
            return Deserialize(input, typeof(object));
        }

        /// <summary>
        /// Reads JSON text into the caller's type T, setting public fields and properties by name.
        /// </summary>
        public T Deserialize<T>(string input)
        {
            return (T)Deserialize(input, typeof(T));
        }

        private object/*?*/ Deserialize(string input, Type targetType)
        {
            if (input == null)
            {
                throw JsonMessages.ArgumentNull("input");
            }
            if (input.Length > MaxJsonLength)
            {
                throw new ArgumentException(JsonMessages.WithParamName(JsonMessages.MaxJsonLengthExceeded, "input"));
            }
            return JsonObjectConverter.ConvertObjectToType(new JsonObjectReader(input, RecursionLimit).ReadRoot(), targetType);
        }
    }
}
