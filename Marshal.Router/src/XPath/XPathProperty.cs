/*
 * One property mapping: an XPath relative to the selected node, the property it fills, and a
 * fallback string used when the XPath finds nothing.
 */
namespace Marshal.Router.XPath
{
	public class XPathProperty
	{
		public string xpath
		{
			get;
			set;
		}
		public string property
		{
			get;
			set;
		}
		public string fallback
		{
			get;
			set;
		}
		public override string ToString()
		{
			return string.Format("{0}=>{1}", this.xpath ?? "", this.property ?? "");
		}
		public XPathProperty(string attributeXPath, string propertyName, string fallbackValue = null) : this()
		{
			this.xpath = attributeXPath;
			this.property = propertyName;
			this.fallback = fallbackValue;
		}
		/// <summary>
		/// XmlSerializer needs this public parameterless constructor.
		/// </summary>
		public XPathProperty()
		{
		}
	}
}
