/*
 * Turns the untyped graph that JsonObjectReader builds into the type a caller asks for.
 * ConvertObjectToType is the one entry point and branches on the value's runtime kind:
 * dictionaries go to ConvertDictionary, object arrays to ConvertArray, strings through the
 * target's TypeConverter, and numbers through Enum.ToObject or Convert.ChangeType. Both helpers
 * call back into ConvertObjectToType for each member or element, so conversion recurses as deep as
 * the graph. AssignableConstruction picks the concrete List or Dictionary to build for a generic
 * target. No state is kept between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace System.Web.Script.Serialization
{
    /// <summary>
    /// Converts what JsonObjectReader gives into a requested type, recursively.
    /// </summary>
    internal static class JsonObjectConverter
    {
        internal static object/*?*/ ConvertObjectToType(object/*?*/ o, Type type)
        {
            // The value is returned unchanged when no conversion is needed, such as a DateTime the
            // reader already made or a Dictionary<string, object> asked for as itself. With type
            // object even null passes here; otherwise null never matches IsInstanceOfType and
            // falls through.
            if (type == typeof(object) || type.IsInstanceOfType(o))
            {
                return o;
            }

            Type nullableOf = Nullable.GetUnderlyingType(type);
            if (nullableOf != null)
            {
                // For T? a null stays null and anything else converts to T. For example, 3.0 read
                // as a decimal becomes a boxed int 3, which the caller's cast to int? accepts.
                return o == null ? null : ConvertObjectToType(o, nullableOf);
            }

            // Past this point only a reference type can take null; an int, bool or struct target
            // throws.
            if (o == null)
            {
                if (type.IsValueType)
                {
                    throw new InvalidOperationException(JsonMessages.ValueTypeCannotBeNull);
                }
                return null;
            }

            // Objects and arrays are the only containers the reader produces, and each builder
            // recurses per entry.
            if (o is Dictionary<string, object> dictionary)
            {
                return ConvertDictionary(dictionary, type);
            }

            if (o is object[] array)
            {
                return ConvertArray(array, type);
            }

            if (o is string s)
            {
                // A string goes through the target's TypeConverter with the invariant culture: "5"
                // to Int32 gives 5, and "Spotted" to an enum gives that member.
                TypeConverter converter = TypeDescriptor.GetConverter(type);
                // If the converter cannot read strings, the value falls through to the final
                // throw, because a string's TypeCode lies outside the numeric range below.
                if (converter.CanConvertFrom(typeof(string)))
                {
                    try
                    {
                        return converter.ConvertFromString(null, CultureInfo.InvariantCulture, s);
                    }
                    catch (Exception)
                    {
                        // Any converter failure is rethrown as a plain Exception naming the text
                        // and the target type, with a new FormatException as its inner exception.
                        // The converter's own exception is not kept.
                        throw new Exception(
                            string.Format(CultureInfo.CurrentCulture, JsonMessages.ConvertInvalidPrimitive, s, type.Name),
                            new FormatException(JsonMessages.FormatBadInput));
                    }
                }
            }

            // The reader's numbers are int, long, decimal and double; bool and DateTime are not numbers.
            TypeCode code = Convert.GetTypeCode(o);
            // SByte to Decimal spans every integer and floating TypeCode; Char sits just below the
            // range, so a char value is not treated as a number.
            if (code >= TypeCode.SByte && code <= TypeCode.Decimal)
            {
                if (type.IsEnum)
                {
                    // An integer becomes the enum member with that value, so a Coat written as 1
                    // reads back as Spotted.
                    return Enum.ToObject(type, o);
                }
                if (typeof(IConvertible).IsAssignableFrom(type))
                {
                    // Any IConvertible target takes the number through Convert.ChangeType, for
                    // example decimal 0.1 into a double, or long into int. A value outside the
                    // target's range throws from that call.
                    return Convert.ChangeType(o, type, CultureInfo.InvariantCulture);
                }
            }

            // Every other pairing ends here, such as true asked for as a class.
            throw new InvalidOperationException(
                string.Format(
                    CultureInfo.CurrentCulture,
                    JsonMessages.CannotConvertObjectToType,
                    JsonMessages.FrameworkFullName(o.GetType()),
                    JsonMessages.FrameworkFullName(type)));
        }

        private static object ConvertDictionary(Dictionary<string, object> dictionary, Type type)
        {
            // A target that Dictionary<K, V> can be assigned to, such as Dictionary<string, int>
            // itself or IDictionary<string, int>, gets a new Dictionary<K, V>.
            Type dictionaryType = AssignableConstruction(typeof(Dictionary<,>), type);
            if (dictionaryType != null)
            {
                Type[] keyAndValue = dictionaryType.GetGenericArguments();
                // JSON names are strings, so only string or object keys are accepted;
                // Dictionary<int, string> is refused before anything is built.
                if (keyAndValue[0] != typeof(string) && keyAndValue[0] != typeof(object))
                {
                    throw new ArgumentException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            JsonMessages.DictionaryTypeNotSupported,
                            JsonMessages.FrameworkFullName(type)));
                }

                IDictionary result = (IDictionary)Activator.CreateInstance(dictionaryType);
                foreach (KeyValuePair<string, object> entry in dictionary)
                {
                    // Keys are copied as they are, and each value is converted to V, recursing for
                    // nested objects.
                    result[entry.Key] = ConvertObjectToType(entry.Value, keyAndValue[1]);
                }
                return result;
            }

            if (type == typeof(string))
            {
                // string has no parameterless constructor, so an object asked for as string is
                // refused here with that message instead of failing in Activator.CreateInstance.
                throw new MissingMethodException(JsonMessages.NoParameterlessCtorString);
            }

            // Members are set by name; names the type lacks, "__type" among them, are skipped.
            object instance = Activator.CreateInstance(type);
            // Lookups use the exact, case-sensitive name. A public field is tried before a
            // property, and a property without a public setter is passed over.
            foreach (KeyValuePair<string, object> entry in dictionary)
            {
                FieldInfo field = type.GetField(entry.Key, BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                {
                    // The value converts to the member's declared type, so a nested object fills a
                    // nested class, and a null aimed at an int field throws.
                    field.SetValue(instance, ConvertObjectToType(entry.Value, field.FieldType));
                    continue;
                }

                PropertyInfo property = type.GetProperty(entry.Key, BindingFlags.Public | BindingFlags.Instance);
                if (property != null && property.GetSetMethod() != null)
                {
                    property.SetValue(instance, ConvertObjectToType(entry.Value, property.PropertyType));
                }
            }
            return instance;
        }

        private static object ConvertArray(object[] array, Type type)
        {
            // Only single-dimension, zero-based arrays are built directly, sized to the JSON
            // array. int[,] is not generic either, so it is refused below.
            if (type.IsSZArray)
            {
                Type elementType = type.GetElementType();
                Array result = Array.CreateInstance(elementType, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    result.SetValue(ConvertObjectToType(array[i], elementType), i);
                }
                return result;
            }

            // Otherwise the target must accept a List<T>: List<T>, IList<T>, ICollection<T> and
            // IEnumerable<T> do, while HashSet<T> does not and reaches the throw.
            Type listType = AssignableConstruction(typeof(List<>), type);
            if (listType != null)
            {
                Type elementType = listType.GetGenericArguments()[0];
                IList result = (IList)Activator.CreateInstance(listType);
                foreach (object item in array)
                {
                    // Elements are converted in order, each to T.
                    result.Add(ConvertObjectToType(item, elementType));
                }
                return result;
            }

            throw new InvalidOperationException(
                string.Format(
                    CultureInfo.InvariantCulture,
                    JsonMessages.ArrayTypeNotSupported,
                    JsonMessages.FrameworkFullName(type)));
        }

        /// <summary>
        /// Constructs definition (List&lt;&gt; or Dictionary&lt;,&gt;) with the type arguments of
        /// type, and returns it when it can be assigned to type; else null.
        /// </summary>
        private static Type/*?*/ AssignableConstruction(Type definition, Type type)
        {
            // The arity check keeps MakeGenericType from getting the wrong number of arguments; a
            // non-generic target such as int returns null at once.
            if (!type.IsGenericType || type.GetGenericArguments().Length != definition.GetGenericArguments().Length)
            {
                return null;
            }
            Type constructed = definition.MakeGenericType(type.GetGenericArguments());
            // For IEnumerable<string> this builds List<string>, which is assignable, so
            // List<string> is returned; for HashSet<string> the result is null.
            return type.IsAssignableFrom(constructed) ? constructed : null;
        }
    }
}
