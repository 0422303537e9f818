 namespace System.Web.Script.Serialization {


     // Unicode code points that are not encoded as two Utf16 surrogates 
     // are invalid in the Json protocol. This class contains method to
     // validate and fix Json strings for such errors.
     internal static class Utf16StringValidator {
        private const char UnicodeReplacementChar = '\uFFFD';

         // Fix unmatched surrogate in the string by replacing
         // unmatched surrogate with replacement chars.
         // Returns the validated string.
         internal static string ValidateString(string input) {
             if(string.IsNullOrEmpty(input)) {
                 return input;
             }
             
             // Most strings are OK, so optimize successful case
             // that requires no allocation.
             int pos = -1;
             // Find the first surrogate; chars before it need no change, so the fix-up loop starts
             // there.
             for(int i = 0; i < input.Length; ++i) {
                 if(char.IsSurrogate(input[i])) {
                     pos = i;
                     break;
                 }
             }
             if(pos < 0) {
                 // No surrogates
                 return input;
             }
             
             // This is case where we need to fix the string.
             char[] chars = input.ToCharArray();
             for(int i = pos; i < chars.Length; ++i) {
                 char ch = chars[i];
                 // A low surrogate that follows a high one is stepped over below, so any low
                 // reached here is unpaired.
                 if(char.IsLowSurrogate(ch)) {
                     chars[i] = UnicodeReplacementChar;
                 } else if(char.IsHighSurrogate(ch)) {
                    if(i + 1 < chars.Length && char.IsLowSurrogate(chars[i + 1])) {
                         ++i;
                     } else {
                         chars[i] = UnicodeReplacementChar;
                     }
                 }
             }
             return new string(chars);
         }
         
     }

 }
