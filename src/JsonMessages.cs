 /*
  * Holds fixed English message texts for JSON serialization errors, plus helpers that shape
  * argument messages and type names. Several texts carry composite-format placeholders such as
  * {0}, so they need matching arguments when formatted. ArgumentNull builds its message through
  * WithParamName, and FrameworkFullName rewrites type names to a fixed mscorlib identity.
  */
 namespace System.Web.Script.Serialization {
     
     using System;
    
     internal static class JsonMessages {
         
         internal const string ArrayTypeNotSupported = "Type \'{0}\' is not supported for deserialization of an array.";
         
         internal const string BadEscape = "Unrecognized escape sequence.";

         /// <summary>
         /// Needs two arguments in order: {0} is the source object's type and {1} the target type.
         /// </summary>
         internal const string CannotConvertObjectToType = "Cannot convert object of type \'{0}\' to type \'{1}\'";

         internal const string CircularReference = "A circular reference was detected while serializing an object of type \'{0}\'.";
                 
         internal const string DepthLimitExceeded = "RecursionLimit exceeded.";
         
         internal const string DictionaryTypeNotSupported = "Type \'{0}\' is not supported for serialization/deserialization of a dictionary, keys must be strings or objects.";

         internal const string ExpectedOpenBrace = "Invalid object passed in, \'{\' expected.";
         
         internal const string IllegalPrimitive = "Invalid JSON primitive: {0}.";
         
         internal const string InvalidArrayEnd = "Invalid array passed in, \']\' expected.";
         
         internal const string InvalidArrayExpectComma = "Invalid array passed in, \',\' expected.";
         
         internal const string InvalidArrayExtraComma = "Invalid array passed in, extra trailing \',\'.";
                 
         internal const string InvalidArrayStart = "Invalid array passed in, \'[\' expected.";

         internal const string InvalidEnumType = "Enums based on System.Int64 or System.UInt64 are not JSON-serializable because JavaScript does not support the necessary precision.";

         internal const string InvalidMaxJsonLength = "Value must be a positive integer.";
         
         internal const string InvalidMemberName = "Invalid object passed in, member name expected.";
                 
         internal const string InvalidObject = "Invalid object passed in, \':\' or \'}\' expected.";
        
         internal const string InvalidRecursionLimit = "RecursionLimit must be a positive integer.";

         internal const string MaxJsonLengthExceeded = "Error during serialization or deserialization using the JSON JavaScriptSerializer. The length of the string exceeds the value set on the maxJsonLength property.";

         internal const string StringNotQuoted = "Invalid string passed in, \'\"\' expected.";
         
         internal const string UnterminatedString = "Unterminated string passed in.";

         internal const string ValueTypeCannotBeNull = "Cannot convert null to a value type.";
         internal const string FormatBadInput = "Input string was not in a correct format.";
         internal const string NoParameterlessCtorString = "No parameterless constructor defined for type of \'System.String\'.";
         internal const string DateTimeBadTicks = "Ticks must be between DateTime.MinValue.Ticks and DateTime.MaxValue.Ticks.";
         /// <summary>
         /// Also needs two arguments: {0} is the rejected value and {1} the type it was meant to
         /// become.
         /// </summary>
         internal const string ConvertInvalidPrimitive = "{0} is not a valid value for {1}.";

        internal static string WithParamName(string message, string paramName) {
            // Example: "Value cannot be null." with paramName "input" gives that sentence, then
            // Environment.NewLine, then "Parameter name: input".
            return message + Environment.NewLine + "Parameter name: " + paramName;
        }

        internal static ArgumentNullException ArgumentNull(string paramName) {
            // The exception gets a null parameter name, so its ParamName stays null and the name
            // appears only inside the message text.
            return new ArgumentNullException(null, WithParamName("Value cannot be null.", paramName));
        }

        internal static string FrameworkFullName(Type type) {
            // FullName is null for generic type parameters and some open generic types, so the
            // short Name is used instead.
            string fullName = type.FullName ?? type.Name;
            string currentAssemblyName = typeof(object).Assembly.FullName;
            // Assembly-qualified generic arguments put the core library's full name inside the
            // type name, and this replacement makes messages show the mscorlib 4.0 identity
            // instead. If the core assembly's name is null, the type name is returned unchanged.
            return (currentAssemblyName == null) ? fullName : fullName.Replace(currentAssemblyName, "mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
        }
    }
    
 }
