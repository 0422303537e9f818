/*
 * Writes a small order as JSON with JavaScriptSerializer and prints the text. It then reads the
 * same text back twice: once untyped, where the object comes back as a string-keyed dictionary,
 * and once into Order, where the public field and the properties are set by name.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace Example
{
    internal class Order
    {
        public int Id;
        public string Customer { get; set; }
        public List<string> Items { get; set; }
    }

    internal static class Program
    {
        private static void Main()
        {
            var serializer = new JavaScriptSerializer();
            var order = new Order { Id = 7, Customer = "Ada", Items = new List<string> { "tea", "cake" } };
            string json = serializer.Serialize(order);
            Console.WriteLine(json);

            var untyped = (Dictionary<string, object>)serializer.DeserializeObject(json);
            Console.WriteLine("Customer read back: " + untyped["Customer"]);

            Order back = serializer.Deserialize<Order>(json);
            Console.WriteLine("Order " + back.Id + " read back with " + string.Join(" and ", back.Items));
        }
    }
}
