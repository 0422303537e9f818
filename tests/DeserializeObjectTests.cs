/*
 * Checks DeserializeObject against JSON text. The tests cover the untyped shapes and number types
 * the reader chooses, the exact message for each malformed case, surrogate replacement, how depth
 * is counted, and the refusal of null and overlong input. Each test builds its own serializer, so
 * settings never carry over between them.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace System.Web.Script.Serialization.Tests
{
    public class DeserializeObjectTests
    {
        [Fact]
        public void ReadsJsonIntoAnUntypedGraph()
        {
            var serializer = new JavaScriptSerializer();
            // Spaces surround every token, including before and after the root, to show that
            // whitespace is skipped everywhere.
            var root = (Dictionary<string, object>)serializer.DeserializeObject(
                " { \"a\" : [ 1 , 3000000000 , 1.5 , true , false , null ] , "
                + "\"b\" : { \"s\" : \"q\\\"\\\\\\/\\b\\f\\n\\r\\t\\u0041\" , \"d\" : \"\\/Date(1577934245678)\\/\" } } ");

            // Elements are compared with Equals, so their types matter: 1 must be int, 3000000000
            // long and 1.5 decimal; a double 1.5 would not match.
            Assert.Equal(new object[] { 1, 3000000000L, 1.5m, true, false, null }, (object[])root["a"]);
            var b = (Dictionary<string, object>)root["b"];
            Assert.Equal("q\"\\/\b\f\n\r\tA", b["s"]);
            var date = new DateTime(2020, 1, 2, 3, 4, 5, 678, DateTimeKind.Utc);
            // The escaped Date string becomes a DateTime whose number is milliseconds after
            // DatetimeMinTimeTicks.
            Assert.Equal(date, b["d"]);

            // Writing the DateTime and reading it back keeps both the instant and the Utc kind.
            var readBack = (DateTime)serializer.DeserializeObject(serializer.Serialize(date));
            Assert.Equal(date, readBack);
            Assert.Equal(DateTimeKind.Utc, readBack.Kind);
        }

        /// <summary>
        /// Each row pairs a malformed text with the exact message its check throws. ThrowsAny also
        /// accepts the ArgumentOutOfRangeException from the date bound.
        /// </summary>
        [Theory]
        [InlineData("\"\\x\"", "Unrecognized escape sequence.")]
        [InlineData("\"\\u00g0\"", "Unrecognized escape sequence.")]
        [InlineData("\"abc", "Unterminated string passed in.")]
        [InlineData("{a:1}", "Invalid object passed in, member name expected.")]
        [InlineData("{\"a\" 1}", "Invalid object passed in, ':' or '}' expected.")]
        [InlineData("{\"a\":1 \"b\":2}", "Invalid object passed in, ':' or '}' expected.")]
        [InlineData("[1", "Invalid array passed in, ']' expected.")]
        [InlineData("[1 2]", "Invalid array passed in, ',' expected.")]
        [InlineData("[1,]", "Invalid array passed in, extra trailing ','.")]
        [InlineData("[tru]", "Invalid JSON primitive: tru.")]
        [InlineData("{} x", "Invalid JSON primitive: x.")]
        [InlineData("\"\\/Date(253402300800000)\\/\"", "Ticks must be between DateTime.MinValue.Ticks and DateTime.MaxValue.Ticks.\nParameter name: ticks")]
        public void MalformedInputNamesItsCase(string input, string message)
        {
            var e = Assert.ThrowsAny<ArgumentException>(() => new JavaScriptSerializer().DeserializeObject(input));
            // Newlines are turned into \n so that the two-line message of the date row compares
            // the same on every platform.
            Assert.Equal(message, e.Message.Replace(Environment.NewLine, "\n"));
        }

        [Fact]
        public void UnpairedSurrogatesAreReplaced()
        {
            var serializer = new JavaScriptSerializer();
            // The escaped lone high surrogate is replaced, while the escaped pair after x is kept.
            Assert.Equal("\uFFFDx\uD83D\uDE00", serializer.DeserializeObject("\"\\ud800x\\ud83d\\ude00\""));
            // A raw lone low surrogate is replaced too, since validation runs on the decoded
            // string.
            Assert.Equal("\uFFFDx", serializer.DeserializeObject("\"\uDC00x\""));
        }

        [Fact]
        public void DepthCountsTheRootAsOne()
        {
            var serializer = new JavaScriptSerializer { RecursionLimit = 2 };
            // With a limit of 2, the object at depth 1 may hold an empty array at depth 2, but the
            // 1 inside [[1]] sits at depth 3.
            Assert.Empty((object[])((Dictionary<string, object>)serializer.DeserializeObject("{\"a\":[]}"))["a"]);
            var e = Assert.Throws<ArgumentException>(() => serializer.DeserializeObject("[[1]]"));
            Assert.Equal("RecursionLimit exceeded.", e.Message);
        }

        [Fact]
        public void RefusesNullAndOverlongInput()
        {
            var serializer = new JavaScriptSerializer { MaxJsonLength = 3 };
            // null is refused with an ArgumentNullException naming input, before any length check.
            var e = Assert.Throws<ArgumentNullException>(() => serializer.DeserializeObject(null));
            Assert.EndsWith("Parameter name: input", e.Message);
            // The length check is strictly greater-than, so three chars pass at a limit of 3, and
            // 123 comes back as a boxed int.
            Assert.Equal(123, serializer.DeserializeObject("123"));
            // Four chars are refused before any parsing, with input as the parameter name.
            var over = Assert.Throws<ArgumentException>(() => serializer.DeserializeObject("1234"));
            Assert.StartsWith("Error during serialization or deserialization", over.Message);
            Assert.EndsWith("Parameter name: input", over.Message);
        }
    }
}
