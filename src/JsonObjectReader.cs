/*
 * Parses JSON text with one cursor, _index, that every method advances in place, so calls must run
 * in the order the text is read. ReadRoot reads one value and then requires that only whitespace
 * remains. ReadValue checks depth, looks at the next non-whitespace char and hands off to
 * ReadObject, ReadArray, ReadString or ReadPrimitive. The container readers call ReadValue again
 * for each member or element with their own depth, so nesting in the text becomes recursion here.
 * An instance reads its input once and keeps no state besides the cursor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Web.Script.Serialization
{
    /// <summary>
    /// Reads JSON text into an object graph: objects become Dictionary&lt;string, object&gt;,
    /// arrays object[], numbers int, long, decimal or double, and \/Date(n)\/ strings DateTime.
    /// </summary>
    internal sealed class JsonObjectReader
    {
        // The raw text between the quotes that the writer gives a DateTime; an ordinary string
        // is never written with its slashes escaped.
        private static readonly Regex DateRegex = new Regex(@"^\\/Date\((-?[0-9]+)\)\\/\z", RegexOptions.CultureInvariant);

        private readonly string _input;
        private readonly int _recursionLimit;
        /// <summary>
        /// Position of the next unread char, shared by every method; it only moves forward.
        /// </summary>
        private int _index;

        internal JsonObjectReader(string input, int recursionLimit)
        {
            _input = input;
            _recursionLimit = recursionLimit;
        }

        internal object/*?*/ ReadRoot()
        {
            object value = ReadValue(0);
            NextToken();
            // A value followed by anything but whitespace is refused with all the leftover text,
            // so "{} x" reports x and "{} x y" reports x y.
            if (_index < _input.Length)
            {
                throw IllegalPrimitive(_input.Substring(_index));
            }
            return value;
        }

        private object/*?*/ ReadValue(int depth)
        {
            // Depth is counted as the writer counts it: the root is at 1.
            if (++depth > _recursionLimit)
            {
                throw new ArgumentException(JsonMessages.DepthLimitExceeded);
            }

            // At the end of input NextToken yields '\0', which falls to ReadPrimitive. It reads an
            // empty token and reports it as an illegal primitive; a stray ',' where a value
            // belongs ends the same way.
            switch (NextToken())
            {
                case '{':
                    return ReadObject(depth);
                case '[':
                    return ReadArray(depth);
                case '"':
                    // start is the first char after the opening quote, and ReadString leaves
                    // _index past the closing one, so _index - 1 - start is the length of the raw
                    // text between the quotes. The date check runs on that raw text, not on the
                    // decoded s: \/Date(5)\/ and /Date(5)/ decode alike, and only the escaped form
                    // becomes a DateTime.
                    int start = _index + 1;
                    string s = ReadString();
                    Match date = DateRegex.Match(_input, start, _index - 1 - start);
                    return date.Success ? ReadDate(date.Groups[1].Value) : s;
                default:
                    return ReadPrimitive();
            }
        }

        private Dictionary<string, object> ReadObject(int depth)
        {
            var dictionary = new Dictionary<string, object>();
            // Steps past '{'; an object with only whitespace inside returns empty.
            _index++;
            if (NextToken() == '}')
            {
                _index++;
                return dictionary;
            }

            while (true)
            {
                // A trailing comma, as in {"a":1,}, arrives here with '}' and is refused as a
                // missing member name.
                if (NextToken() != '"')
                {
                    throw new ArgumentException(JsonMessages.InvalidMemberName);
                }
                // Names are read with ReadString, never ReadValue, so a name shaped like a date
                // stays a string and adds no depth.
                string name = ReadString();
                if (NextToken() != ':')
                {
                    throw new ArgumentException(JsonMessages.InvalidObject);
                }
                _index++;
                // A repeated name keeps the last value.
                dictionary[name] = ReadValue(depth);

                char c = NextToken();
                // The char after a value is consumed before it is checked; text that ends before
                // '}' gives '\0' and InvalidObject.
                _index++;
                if (c == '}')
                {
                    return dictionary;
                }
                if (c != ',')
                {
                    throw new ArgumentException(JsonMessages.InvalidObject);
                }
            }
        }

        private object[] ReadArray(int depth)
        {
            var list = new List<object>();
            _index++;
            // An empty array returns without calling ReadValue, so [[]] stays within a limit of 2,
            // while [[1]] does not.
            if (NextToken() == ']')
            {
                _index++;
                return list.ToArray();
            }

            while (true)
            {
                list.Add(ReadValue(depth));

                char c = NextToken();
                if (c == ']')
                {
                    _index++;
                    return list.ToArray();
                }
                // '\0' means the text ended inside the array, as in [1, and that case has its own
                // message.
                if (c == '\0')
                {
                    throw new ArgumentException(JsonMessages.InvalidArrayEnd);
                }
                if (c != ',')
                {
                    throw new ArgumentException(JsonMessages.InvalidArrayExpectComma);
                }
                _index++;
                // A ']' straight after a comma, as in [1,], is refused instead of being read as
                // the end.
                if (NextToken() == ']')
                {
                    throw new ArgumentException(JsonMessages.InvalidArrayExtraComma);
                }
            }
        }

        /// <summary>
        /// Reads a quoted string from its opening quote, decodes its escapes and replaces
        /// unpaired surrogates.
        /// </summary>
        private string ReadString()
        {
            StringBuilder sb = new StringBuilder();
            // _index starts on the opening quote and ends just past the closing one.
            _index++;
            while (true)
            {
                char c = NextStringChar();
                if (c == '"')
                {
                    return Utf16StringValidator.ValidateString(sb.ToString());
                }
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }

                c = NextStringChar();
                switch (c)
                {
                    case '"':
                    case '\\':
                    case '/': sb.Append(c); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        int code = 0;
                        for (int i = 0; i < 4; i++)
                        {
                            char hex = NextStringChar();
                            if (!Uri.IsHexDigit(hex))
                            {
                                throw new ArgumentException(JsonMessages.BadEscape);
                            }
                            code = code * 16 + Uri.FromHex(hex);
                        }
                        sb.Append((char)code);
                        break;
                    default:
                        throw new ArgumentException(JsonMessages.BadEscape);
                }
            }
        }

        private char NextStringChar()
        {
            // Running out of text inside a string, even in the middle of an escape, is reported as
            // unterminated.
            if (_index >= _input.Length)
            {
                throw new ArgumentException(JsonMessages.UnterminatedString);
            }
            return _input[_index++];
        }

        private static DateTime ReadDate(string milliseconds)
        {
            long ms;
            // The bounds are the millisecond offsets of DateTime.MinValue and DateTime.MaxValue
            // from DatetimeMinTimeTicks, truncated toward zero: -62135596800000 and
            // 253402300799999, so 253402300800000 is refused. Because the regex allows only a sign
            // and digits, TryParse fails only on a run too long for a long.
            if (!long.TryParse(milliseconds, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out ms)
                || ms < (DateTime.MinValue.Ticks - JavaScriptSerializer.DatetimeMinTimeTicks) / TimeSpan.TicksPerMillisecond
                || ms > (DateTime.MaxValue.Ticks - JavaScriptSerializer.DatetimeMinTimeTicks) / TimeSpan.TicksPerMillisecond)
            {
                throw new ArgumentOutOfRangeException(null, JsonMessages.WithParamName(JsonMessages.DateTimeBadTicks, "ticks"));
            }
            // Within those bounds the tick sum stays inside DateTime's range, and the result is
            // always marked Utc.
            return new DateTime(ms * TimeSpan.TicksPerMillisecond + JavaScriptSerializer.DatetimeMinTimeTicks, DateTimeKind.Utc);
        }

        /// <summary>
        /// Reads true, false, null or a number, up to the next whitespace or separator.
        /// </summary>
        private object/*?*/ ReadPrimitive()
        {
            int start = _index;
            // The token ends at whitespace, ',', ':', ']', '}' or the end of the text. '{', '['
            // and '"' do not end it, so 1"x" is read as one bad token.
            while (_index < _input.Length && ",:]}".IndexOf(_input[_index]) < 0 && !char.IsWhiteSpace(_input[_index]))
            {
                _index++;
            }
            string token = _input.Substring(start, _index - start);

            // The literals match case-sensitively, so True or NULL go on to fail as numbers.
            switch (token)
            {
                case "true": return true;
                case "false": return false;
                case "null": return null;
            }

            // The narrowest type that holds the number; only double takes an exponent.
            int i;
            long l;
            decimal m;
            double d;
            // For example, 1 gives int; 3000000000 exceeds int.MaxValue and gives long; 1.5 gives
            // decimal 1.5m, not double; and 1e3 fails decimal and becomes double 1000.
            if (int.TryParse(token, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out i))
            {
                return i;
            }
            if (long.TryParse(token, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l))
            {
                return l;
            }
            // An integer too long for long, such as twenty nines, also lands in decimal here.
            if (decimal.TryParse(token, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out m))
            {
                return m;
            }
            if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                return d;
            }
            // A token no parser accepts, such as tru, is reported exactly as written.
            throw IllegalPrimitive(token);
        }

        private static ArgumentException IllegalPrimitive(string text)
        {
            return new ArgumentException(string.Format(CultureInfo.InvariantCulture, JsonMessages.IllegalPrimitive, text));
        }

        /// <summary>
        /// Skips whitespace and returns the char there, or '\0' at the end of the input.
        /// </summary>
        private char NextToken()
        {
            while (_index < _input.Length && char.IsWhiteSpace(_input[_index]))
            {
                _index++;
            }
            // The returned char is not consumed; each caller steps past it itself.
            return _index < _input.Length ? _input[_index] : '\0';
        }
    }
}
