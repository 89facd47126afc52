/*
 * Tests XPathObject, which builds objects from XML. Template maps each property of a type to the
 * attribute of the same name, while an explicit XPathProperty gives a path, a property and a
 * fallback. A mapping can be saved to a file and loaded back unchanged.
 */
using System.IO;
using Marshal.Router.XPath;
using Xunit;

namespace Marshal.Router.Tests
{
	public class XPathObjectTests
	{
		public class Order
		{
			public int Id { get; set; }
			public string Customer { get; set; }
			public decimal Total { get; set; }
		}

		private const string Xml = "<Orders xmlns=\"urn:orders\"><Order Id=\"1\" Customer=\"Ann\" Total=\"12.5\"><Name>Ann A.</Name><Sum>12.5</Sum></Order><Order Id=\"2\" Customer=\"Bob\" Total=\"3\"><Name>Bob B.</Name></Order></Orders>";

		private static string Rows(object[] orders)
		{
			return string.Join(";", System.Array.ConvertAll(orders, o => ((Order)o).Id + "," + ((Order)o).Customer + "," + ((Order)o).Total));
		}

		[Fact]
		public void CreatesInstancesThroughATemplateOrExplicitMappings()
		{
			XPathObject template = new XPathObject();
			template.Template(typeof(Order));
			Assert.Equal("1,Ann,12.5;2,Bob,3", Rows(template.CreateInstancesFromText(Xml)));

			// The p prefix is expected to stand for the document's default namespace. Id stays 0
			// because nothing maps it, and the order with no Sum gets the fallback -1.
			XPathObject mapping = new XPathObject { xpath = "p:Order", classType = typeof(Order) };
			mapping.propertyXPaths.Add(new XPathProperty("p:Name", "Customer"));
			mapping.propertyXPaths.Add(new XPathProperty("p:Sum", "Total", "-1"));
			Assert.Equal("0,Ann A.,12.5;0,Bob B.,-1", Rows(mapping.CreateInstancesFromText(Xml)));
		}

		[Fact]
		public void AMappingFileReadsBackToTheSameMapping()
		{
			XPathObject mapping = new XPathObject();
			mapping.Template(typeof(Order));
			// Index 2 is Total in the template's property order, and its fallback must survive the
			// trip through the file.
			mapping.propertyXPaths[2].fallback = "7";
			string file = Path.GetTempFileName();
			try
			{
				mapping.Serialize(file);
				XPathObject loaded = new XPathObject(file);
				Assert.Equal(typeof(Order), loaded.classType);
				Assert.Equal(mapping.xpath, loaded.xpath);
				Assert.Equal("@Id=>Id=;@Customer=>Customer=;@Total=>Total=7", string.Join(";", loaded.propertyXPaths.ConvertAll(p => p + "=" + p.fallback)));
				Assert.Equal(Rows(mapping.CreateInstancesFromText(Xml)), Rows(loaded.CreateInstancesFromText(Xml)));
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
