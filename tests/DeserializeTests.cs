/*
 * Checks Deserialize<T> on typed targets. It runs a full round trip of Profile through Serialize
 * and back, tests conversions from strings, numbers and null, and tests the exception each
 * unconvertible case throws. Profile mixes fields with one property across many member kinds the
 * converter handles: nested class, list, array, dictionary, Guid, DateTime, nullable, self-typed
 * reference, char, Uri and decimal.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace System.Web.Script.Serialization.Tests
{
    public class Profile
    {
        public string Name;
        public int Age { get; set; }
        public Coat Coat;
        public List<string> Tags;
        public double[] Scores;
        public Dictionary<string, int> Counts;
        public Guid Id;
        public DateTime Born;
        public int? Rank;
        /// <summary>
        /// Friend has Profile's own type, so a nested object is filled member by member through the
        /// same code.
        /// </summary>
        public Profile Friend;
        public char Initial;
        public Uri Home;
        public decimal Balance;
    }

    public class DeserializeTests
    {
        [Fact]
        public void ReadsWhatSerializeWroteIntoTheCallersType()
        {
            var serializer = new JavaScriptSerializer();
            var profile = new Profile
            {
                Name = "Ada",
                Age = 36,
                Coat = Coat.Spotted,
                Tags = new List<string> { "x", "y" },
                Scores = new[] { 0.1, 2.0 },
                Counts = new Dictionary<string, int> { ["a"] = 1 },
                Id = Guid.NewGuid(),
                Born = new DateTime(1815, 12, 10, 1, 2, 3, 4, DateTimeKind.Utc),
                Rank = 2,
                Friend = new Profile { Name = "Bob", Initial = 'B' },
                Initial = 'A',
                Home = new Uri("http://localhost/a?b=1"),
                Balance = 12.50m,
            };
            string json = serializer.Serialize(profile);

            Profile back = serializer.Deserialize<Profile>(json);

            // Profile has no Equals, so the round trip is judged by writing the read object again:
            // any member lost or changed would alter the text.
            Assert.Equal(json, serializer.Serialize(back));
            // The DateTime kind is checked on its own as well.
            Assert.Equal(DateTimeKind.Utc, back.Born.Kind);
        }

        [Fact]
        public void ConvertsStringsNumbersAndNulls()
        {
            var serializer = new JavaScriptSerializer();
            // The quoted number reaches int through Int32's TypeConverter, not through the numeric
            // path.
            Assert.Equal(5, serializer.Deserialize<int>("\"5\""));
            Assert.Equal(Coat.Spotted, serializer.Deserialize<Coat>("\"Spotted\""));
            Assert.Null(serializer.Deserialize<int?>("null"));
            // 3.0 is read as a decimal and converted to int 3 under the nullable branch.
            Assert.Equal(3, serializer.Deserialize<int?>("3.0"));
            // __type and Other have no member on Node and are skipped; Next, a reference field,
            // takes the null.
            Assert.Null(serializer.Deserialize<Node>("{\"__type\":\"N\",\"Other\":1,\"Next\":null}").Next);
        }

        [Fact]
        public void ConversionErrorsNameTheirCase()
        {
            var serializer = new JavaScriptSerializer();
            Assert.Equal("Cannot convert null to a value type.",
                Assert.Throws<InvalidOperationException>(() => serializer.Deserialize<int>("null")).Message);

            // Assert.Throws needs the exact type, so this pins the plain Exception wrapper and its
            // FormatException inner exception.
            var invalid = Assert.Throws<Exception>(() => serializer.Deserialize<int>("\"abc\""));
            Assert.Equal("abc is not a valid value for Int32.", invalid.Message);
            Assert.Equal("Input string was not in a correct format.", Assert.IsType<FormatException>(invalid.InnerException).Message);

            // In turn, the remaining cases reach ConvertArray's throw, the string check in
            // ConvertDictionary, its key check, and the last fallthrough of ConvertObjectToType.
            Assert.Equal("Type 'System.Int32' is not supported for deserialization of an array.",
                Assert.Throws<InvalidOperationException>(() => serializer.Deserialize<int>("[1]")).Message);
            Assert.Equal("No parameterless constructor defined for type of 'System.String'.",
                Assert.Throws<MissingMethodException>(() => serializer.Deserialize<string>("{}")).Message);
            // Only the start is compared, since the assembly-qualified name goes on with assembly
            // details.
            Assert.StartsWith("Type 'System.Collections.Generic.Dictionary`2[[System.Int32, mscorlib,",
                Assert.Throws<ArgumentException>(() => serializer.Deserialize<Dictionary<int, string>>("{}")).Message);
            Assert.Equal("Cannot convert object of type 'System.Boolean' to type 'System.Web.Script.Serialization.Tests.Node'",
                Assert.Throws<InvalidOperationException>(() => serializer.Deserialize<Node>("true")).Message);
        }
    }
}
