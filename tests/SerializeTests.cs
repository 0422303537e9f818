/*
 * Checks the text Serialize writes and the limits it enforces, and declares Coat and Node, which
 * the deserialize tests also use. The expected strings pin the writer's output: member order,
 * escapes, date and number formats, cycle detection, depth counting, refused key and enum types,
 * and how MaxJsonLength is measured against the output.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Xunit;

namespace System.Web.Script.Serialization.Tests
{
    public enum Coat { Plain, Spotted }

    /// <summary>
    /// An enum whose underlying type is long, which the writer refuses.
    /// </summary>
    public enum LongCoat : long { Plain }

    public class Animal
    {
        public string Name;
        public int Legs { get; set; }
    }

    /// <summary>
    /// Dog adds a field and a property to Animal's, so the expected text shows the order in which
    /// inherited and own members come out.
    /// </summary>
    public class Dog : Animal
    {
        public bool Barks;
        public Coat Coat { get; set; }
    }

    public class Node
    {
        public Node Next;
    }

    public class SerializeTests
    {
        [Fact]
        public void SerializesAnObjectGraph()
        {
            var graph = new Dictionary<string, object>
            {
                ["dog"] = new Dog { Name = "Rex", Legs = 4, Barks = true, Coat = Coat.Spotted },
                ["__type"] = "Pet",
                ["list"] = new List<object>
                {
                    "a\"b\\c\td<e&f'g",
                    new DateTime(2020, 1, 2, 3, 4, 5, 678, DateTimeKind.Utc),
                    0.1,
                    1.0 / 3,
                    new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"),
                },
            };

            Assert.Equal(
                "{\"__type\":\"Pet\",\"dog\":{\"Name\":\"Rex\",\"Barks\":true,\"Legs\":4,\"Coat\":1},"
                + "\"list\":[\"a\\\"b\\\\c\\td\\u003ce\\u0026f\\u0027g\",\"\\/Date(1577934245678)\\/\","
                + "0.1,0.33333333333333331,\"0f8fad5b-d9cb-469f-a165-70867728950e\"]}",
                new JavaScriptSerializer().Serialize(graph));
        }

        [Fact]
        public void OnlyATrueCycleIsCircular()
        {
            var serializer = new JavaScriptSerializer();
            var shared = new List<int> { 1 };
            // The same list reached twice is not a cycle, so both copies are written; only a Node
            // that refers to itself throws.
            Assert.Equal("[[1],[1]]", serializer.Serialize(new[] { shared, shared }));

            var node = new Node();
            node.Next = node;
            var e = Assert.Throws<InvalidOperationException>(() => serializer.Serialize(node));
            Assert.Equal("A circular reference was detected while serializing an object of type 'System.Web.Script.Serialization.Tests.Node'.", e.Message);
        }

        [Fact]
        public void RecursionLimitCountsTheRootAsOne()
        {
            // With a limit of 2, the array root is at depth 1 and its ints at 2; a nested array
            // pushes the ints to 3.
            var serializer = new JavaScriptSerializer { RecursionLimit = 2 };
            Assert.Equal("[1]", serializer.Serialize(new[] { 1 }));
            var e = Assert.Throws<ArgumentException>(() => serializer.Serialize(new[] { new[] { 1 } }));
            Assert.Equal("RecursionLimit exceeded.", e.Message);
        }

        [Fact]
        public void RejectsNonStringKeysAndLongEnums()
        {
            var serializer = new JavaScriptSerializer();
            var e = Assert.Throws<ArgumentException>(() => serializer.Serialize(new Dictionary<int, string> { [1] = "a" }));
            // Only the start is compared, because the rest of the assembly-qualified name carries
            // assembly details.
            Assert.StartsWith("Type 'System.Collections.Generic.Dictionary`2[[System.Int32, mscorlib, Version=4.0.0.0,", e.Message);
            Assert.Throws<InvalidOperationException>(() => serializer.Serialize(LongCoat.Plain));
        }

        [Fact]
        public void MaxJsonLengthCountsOnlyTheTextWritten()
        {
            var serializer = new JavaScriptSerializer { MaxJsonLength = 5 };
            var output = new StringBuilder("before");
            // The builder already holds six chars, yet only the five written for "abc" with its
            // quotes count against the limit of 5; "abcd" needs six and throws.
            serializer.Serialize("abc", output);
            Assert.Equal("before\"abc\"", output.ToString());
            var e = Assert.Throws<InvalidOperationException>(() => serializer.Serialize("abcd"));
            Assert.StartsWith("Error during serialization or deserialization", e.Message);
        }

        [Fact]
        public void SettingsBelowOneAreRefused()
        {
            var serializer = new JavaScriptSerializer();
            var e = Assert.Throws<ArgumentOutOfRangeException>(() => serializer.MaxJsonLength = 0);
            Assert.Contains("Value must be a positive integer.", e.Message);
            e = Assert.Throws<ArgumentOutOfRangeException>(() => serializer.RecursionLimit = 0);
            Assert.Contains("RecursionLimit must be a positive integer.", e.Message);
            // Refused values leave the settings as they were, here the defaults.
            Assert.Equal(2097152, serializer.MaxJsonLength);
            Assert.Equal(100, serializer.RecursionLimit);
        }
    }
}
