using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace System.Web.Script.Serialization
{
    /// <summary>
    /// Writes JSON text into a caller-supplied StringBuilder. Output already appended stays there
    /// when an exception is thrown partway through.
    /// </summary>
    internal sealed class JsonObjectWriter
    {
        private readonly int _recursionLimit;

        internal JsonObjectWriter(int recursionLimit)
        {
            _recursionLimit = recursionLimit;
        }


        internal void SerializeValue(object/*?*/ o, StringBuilder sb, int depth, HashSet<object>/*?*/ objectsInUse)
        {
            // Depth is raised before the check and passed by value, so siblings share a depth.
            // With a limit of 2 and a starting depth of 0, the root is at 1, its children at 2,
            // and a grandchild throws.
            if (++depth > _recursionLimit)
            {
                throw new ArgumentException(JsonMessages.DepthLimitExceeded);
            }

            SerializeValueInternal(o, sb, depth, objectsInUse);
        }

        private void SerializeValueInternal(object/*?*/ o, StringBuilder sb, int depth, HashSet<object>/*?*/ objectsInUse)
        {
            // DBNull is written as null, the same as a null reference.
            if (o == null || DBNull.Value.Equals(o))
            {
                sb.Append("null");
                return;
            }

            if (o is string input)
            {
                SerializeString(input, sb);
                return;
            }

            if (o is char c)
            {
                if (c == '\0')
                {
                    // this is needed for legacy scenarios where CLR serialized StringBuilder
                    // and sent "\0" as UTF-8 chars. We should be able to handle this by converting it
                    // to null value to sanitize it.
                    sb.Append("null");
                    return;
                }
                else
                {
                    SerializeString(c.ToString(), sb);
                    return;
                }
            }

            if (o is bool b)
            {
                sb.Append(b ? "true" : "false");
                return;
            }

            if (o is DateTime dt)
            {
                SerializeDateTime(dt, sb);
                return;
            }

            if (o is DateTimeOffset dto)
            {
                // UtcDateTime has Kind Utc, so the later ToUniversalTime does not shift it again;
                // the offset itself is not written.
                SerializeDateTime(dto.UtcDateTime, sb);
                return;
            }

            if (o is Guid)
            {
                // Guid.ToString() gives the hyphenated 32-digit form.
                sb.Append('"').Append(o.ToString()).Append('"');
                return;
            }

            if (o is Uri uri)
            {
                sb.Append('"').Append(uri.GetComponents(UriComponents.SerializationInfoString, UriFormat.UriEscaped)).Append('"');
                return;
            }

            if (o is double d)
            {
                sb.Append(FrameworkNumberFormat.DoubleRoundTrip(d));
                return;
            }
            if (o is float f)
            {
                sb.Append(FrameworkNumberFormat.SingleRoundTrip(f));
                return;
            }

            Type type = o.GetType();
            // Double and float are primitive too, so they must be handled above to keep the
            // round-trip check. A primitive that is not IConvertible falls back to its own
            // ToString.
            if (type.IsPrimitive || o is decimal)
            {
                // JSON allows for numeric strings like '5', but not '5.0' etc.  As a result,
                // we need to perform ToString using the InvariantCulture.
                sb.Append(o is IConvertible convertible ? convertible.ToString(CultureInfo.InvariantCulture) : o.ToString());
                return;
            }

            if (type.IsEnum)
            {
                // Enums are written as their underlying numeric value; 64-bit based enums
                // are rejected because JavaScript numbers cannot hold them precisely.
                Type underlyingType = Enum.GetUnderlyingType(type);
                if (underlyingType == typeof(Int64) || underlyingType == typeof(UInt64))
                {
                    throw new InvalidOperationException(JsonMessages.InvalidEnumType);
                }

                // The "D" format writes the numeric value even for combined flags, such as 3
                // rather than names.
                sb.Append(((Enum)o).ToString("D"));
                return;
            }

            // The set is created only once a container or custom object is reached. It holds the
            // current chain of nested objects, so only a true cycle throws.
            if (objectsInUse == null)
            {
                // Track objects by reference so that circular references are detected
                // regardless of how Equals and GetHashCode are overridden.
                objectsInUse = new HashSet<object>(ReferenceEqualityComparer.Instance);
            }
            else if (objectsInUse.Contains(o))
            {
                throw new InvalidOperationException(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        JsonMessages.CircularReference,
                        JsonMessages.FrameworkFullName(type)));
            }

            objectsInUse.Add(o);
            try
            {
                // Dictionaries must be tested before IEnumerable, because IDictionary also
                // enumerates; strings were handled earlier for the same reason.
                if (o is IDictionary dictionary)
                {
                    SerializeDictionary(dictionary, sb, depth, objectsInUse);
                    return;
                }

                if (o is IEnumerable enumerable)
                {
                    SerializeEnumerable(enumerable, sb, depth, objectsInUse);
                    return;
                }

                // put this last since it's likely the most expensive check 
                SerializeCustomObject(o, sb, depth, objectsInUse);
            }
            finally
            {
                // Removing the object on the way out lets the same instance appear again as a
                // sibling without being reported as circular.
                objectsInUse.Remove(o);
            }
        }

        private void SerializeDictionary(IDictionary o, StringBuilder sb, int depth, HashSet<object> objectsInUse)
        {
            sb.Append('{');

            // Add __type property first (supports round-tripping through a DataContractJsonSerializer).
            // Order this way to simplify comma logic.
            bool isFirstElement = true;
            bool typePropertyPending = false;
            // Writing __type before the loop means every later entry can simply prepend a comma.
            if (o.Contains("__type"))
            {
                isFirstElement = false;
                typePropertyPending = true;
                SerializeDictionaryKeyValue("__type", o["__type"], sb, depth, objectsInUse);
            }

            foreach (DictionaryEntry entry in o)
            {
                // Keys are accepted only as strings; any other key type throws.
                if (!(entry.Key is string key))
                {
                    throw new ArgumentException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            JsonMessages.DictionaryTypeNotSupported,
                            JsonMessages.FrameworkFullName(o.GetType())));
                }

                // The entry written up front is skipped once; the match is ordinal and
                // case-sensitive.
                if (typePropertyPending
                    && string.Equals(key, "__type", StringComparison.Ordinal))
                {
                    typePropertyPending = false;
                    continue;
                }

                if (!isFirstElement)
                {
                    sb.Append(',');
                }

                SerializeDictionaryKeyValue(key, entry.Value, sb, depth, objectsInUse);
                isFirstElement = false;
            }

            sb.Append('}');
        }

        private void SerializeDictionaryKeyValue(string key, object value, StringBuilder sb, int depth, HashSet<object> objectsInUse)
        {
            SerializeString(key, sb);
            sb.Append(':');
            SerializeValue(value, sb, depth, objectsInUse);
        }

        private void SerializeEnumerable(IEnumerable enumerable, StringBuilder sb, int depth, HashSet<object> objectsInUse)
        {
            sb.Append('[');
            bool isFirstElement = true;
            foreach (object o in enumerable)
            {
                if (!isFirstElement)
                {
                    sb.Append(',');
                }

                SerializeValue(o, sb, depth, objectsInUse);
                isFirstElement = false;

            }
            sb.Append(']');
        }

        /// <summary>
        /// Public instance fields are written first, then readable properties.
        /// </summary>
        private void SerializeCustomObject(object o, StringBuilder sb, int depth, HashSet<object> objectsInUse)
        {
            bool isFirstElement = true;
            Type type = o.GetType();
            sb.Append('{');

            // Public instance fields first, then public instance properties,
            // each in declaration order (base class first).
            foreach (FieldInfo fieldInfo in DeclarationOrder(type.GetFields(BindingFlags.Public | BindingFlags.Instance), type))
            {
                if (!isFirstElement)
                    sb.Append(',');

                SerializeString(fieldInfo.Name, sb);
                sb.Append(':');
                SerializeValue(fieldInfo.GetValue(o), sb, depth, objectsInUse);

                isFirstElement = false;
            }

            foreach (PropertyInfo propertyInfo in DeclarationOrder(type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty), type))
            {
                // A write-only property has no public getter. An indexer's getter takes
                // parameters, so neither can be read with Invoke(o, null).
                MethodInfo getMethod = propertyInfo.GetGetMethod();
                // Ignore properties without a public getter and indexed properties.
                if (getMethod == null
                    || getMethod.GetParameters().Length != 0)
                    continue;

                if (!isFirstElement)
                    sb.Append(',');

                SerializeString(propertyInfo.Name, sb);
                sb.Append(':');
                // An exception thrown inside the getter arrives wrapped in
                // TargetInvocationException.
                SerializeValue(getMethod.Invoke(o, null), sb, depth, objectsInUse);

                isFirstElement = false;
            }

            sb.Append('}');
        }

        /// <summary>
        /// Orders reflected members by declaring type (base-class members first)
        /// and, within a type, by metadata token; members that compare equal keep
        /// their original reflected order.
        /// </summary>
        private static IEnumerable<T> DeclarationOrder<T>(T[] members, Type type) where T : MemberInfo
        {
            // The type itself gets depth 0, its base 1, and so on up to object.
            var depthOf = new Dictionary<Type, int>();
            int depth = 0;
            for (Type t = type; t != null; t = t.BaseType)
            {
                depthOf[t] = depth++;
            }

            var ordered = new List<KeyValuePair<int, T>>(members.Length);
            for (int i = 0; i < members.Length; i++)
            {
                ordered.Add(new KeyValuePair<int, T>(i, members[i]));
            }

            // The original index is used as the final tie-breaker so the result
            // does not depend on the stability of the sort.
            ordered.Sort(delegate (KeyValuePair<int, T> a, KeyValuePair<int, T> b)
            {
                int depthA, depthB;
                // A declaring type missing from the chain reads as depth 0.
                depthOf.TryGetValue(a.Value.DeclaringType, out depthA);
                depthOf.TryGetValue(b.Value.DeclaringType, out depthB);
                // Greater depth sorts first, so members declared on base types come before
                // those of the type itself.
                if (depthA != depthB)
                {
                    return depthB.CompareTo(depthA);
                }

                // Within one declaring type, metadata tokens follow the order members were
                // declared.
                int tokenCompare = a.Value.MetadataToken.CompareTo(b.Value.MetadataToken);
                return tokenCompare != 0 ? tokenCompare : a.Key.CompareTo(b.Key);
            });

            foreach (KeyValuePair<int, T> entry in ordered)
            {
                yield return entry.Value;
            }
        }
        private static void SerializeDateTime(DateTime datetime, StringBuilder sb)
        {
            // To be formatted as JSON Date per - http://msdn.microsoft.com/en-us/library/bb299886.aspx#intro_to_json_sidebarb

            sb.Append(@"""\/Date(");
            // Ticks are converted to UTC first; a Kind of Unspecified is treated as local. Integer
            // division drops sub-millisecond ticks toward zero: 15,000 ticks becomes 1 ms.
            sb.Append(((datetime.ToUniversalTime().Ticks - JavaScriptSerializer.DatetimeMinTimeTicks) / TimeSpan.TicksPerMillisecond).ToString(CultureInfo.InvariantCulture));
            sb.Append(@")\/""");
        }

        private static void SerializeString(string input, StringBuilder sb)
        {
            sb.Append('"');
            JavaScriptStringEncode(input, sb);
            sb.Append('"');
        }

        /// <summary>
        /// Encode a string using JavaScript encoding.
        /// '\"', '\\', newline, carriage return, tab, html start/end tags
        /// and unicode characters are escaped.
        /// Characters are processed one at a time.
        /// </summary>
        /// <param name="value">the string to encode</param>
        private static void JavaScriptStringEncode(string value, StringBuilder b)
        {
            // Null and empty both produce nothing, so SerializeString writes "" for either.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            foreach(char c in value)
            {
                switch (c)
                {
                    case '\t': b.Append(@"\t"); break;
                    case '\n': b.Append(@"\n"); break;
                    case '\r': b.Append(@"\r"); break;
                    case '\f': b.Append(@"\f"); break;
                    case '\b': b.Append(@"\b"); break;
                    case '\\': b.Append(@"\\"); break;
                    case '\"': b.Append(@"\"""); break;
                    default:
                        if (CharRequiresJavaScriptEncoding(c))
                        {
                            b.Append("\\u");
                            b.Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            b.Append(c);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Detect if a char requires encoding
        /// The encoded characters are also the one requiring encoding in E4X.
        /// </summary>
        /// <param name="c">the char to test</param>
        /// <returns>true if the char need to be encoded</returns>
        private static bool CharRequiresJavaScriptEncoding(char c)
        {
            // U+0085, U+2028 and U+2029 act as line breaks in some JavaScript or HTML contexts, so
            // they are written escaped rather than raw.
            return c < ' '    // control chars
                || c == '"'   // quote
                || c == '\\'  // backslash
                || c == '\''  // quote
                || c == '<'   // html start/end tags security
                || c == '>'   // html start/end tags security
                || c == '&'   // html ampersand for security
                || c == '\x0085' // newline
                || c == '\x2028' // line seperator
                || c == '\x2029'; // paragraph seperator
        }
    }
}
