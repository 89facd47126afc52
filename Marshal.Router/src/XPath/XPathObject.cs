/*
 * Reads objects out of XML: xpath selects nodes, and each node yields a new classType instance.
 * That instance's properties are filled through string TypeConverters from the per-property XPath
 * entries, each evaluated relative to the node. The mapping itself is saved and loaded as XML with
 * XmlSerializer, with classType carried by name. Template builds a default mapping for a type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Marshal.Router.XPath
{
	public class XPathObject
	{
		public string prefix
		{
			get;
			set;
		}
		public string xpath
		{
			get;
			set;
		}
		[XmlIgnore]
		public Type classType
		{
			get;
			set;
		}
		/// <summary>
		/// classType by its assembly-qualified name, which is how a mapping file carries it.
		/// </summary>
		[XmlElement("classType")]
		public string classTypeName
		{
			get
			{
				return this.classType == null ? null : this.classType.AssemblyQualifiedName;
			}
			set
			{
				// Throws if the name cannot be resolved, so a bad mapping file fails during
				// Deserialize.
				this.classType = value == null ? null : Type.GetType(value, true);
			}
		}
		public List<XPathProperty> propertyXPaths
		{
			get;
			set;
		}
		public object[] CreateInstancesFromText(string xml)
		{
			using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
			{
				return this.CreateInstances(memoryStream);
			}
		}
		public object[] CreateInstances(string xmlFile)
		{
			using (FileStream fileStream = new FileStream(xmlFile, FileMode.Open, FileAccess.Read))
			{
				return this.CreateInstances(fileStream);
			}
		}
		public object[] CreateInstances(Stream stream)
		{
			List<object> instances = new List<object>();
			XmlDocument xmlDocument = new XmlDocument();
			// With no XmlResolver, external DTDs and entities are not fetched while loading.
			xmlDocument.XmlResolver = null;
			xmlDocument.Load(stream);
			XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
			if (xmlDocument.DocumentElement != null)
			{
				// Binding the prefix to the root element's namespace lets an xpath like //p:Item
				// match even when the document uses a default namespace. Other xmlns declarations
				// on the root are added under their own prefixes. One that equals the prefix is
				// skipped, so the binding to the root's namespace stays.
				xmlNamespaceManager.AddNamespace(this.prefix, xmlDocument.DocumentElement.NamespaceURI);
				foreach (XmlAttribute xmlAttribute in xmlDocument.DocumentElement.Attributes)
				{
					if (xmlAttribute.Name.StartsWith("xmlns:") && string.Compare(this.prefix, xmlAttribute.LocalName) != 0)
					{
						xmlNamespaceManager.AddNamespace(xmlAttribute.LocalName, xmlAttribute.Value);
					}
				}
			}
			XmlNodeList xmlNodeList = xmlDocument.DocumentElement.SelectNodes(this.xpath, xmlNamespaceManager);
			foreach (XmlNode xmlNode in xmlNodeList)
			{
				object instance = this.classType.Assembly.CreateInstance(this.classType.FullName);
				foreach (XPathProperty propertyXPath in this.propertyXPaths)
				{
					PropertyInfo property = this.classType.GetProperty(propertyXPath.property);
					XmlNode valueNode = xmlNode.SelectSingleNode(propertyXPath.xpath, xmlNamespaceManager);
					// Properties whose type has no converter from string are left unset, even when
					// a node or a fallback exists.
					TypeConverter converter = TypeDescriptor.GetConverter(property.PropertyType);
					if (converter != null && converter.CanConvertFrom(typeof(string)))
					{
						if (valueNode != null)
						{
							// An attribute gives its value and an element its whole inner text.
							// For example, with @Count on <p:Item Count="3"/> an int Count becomes
							// 3. If the attribute is missing, a fallback of "0" gives 0, and with
							// no fallback the default stays.
							string text = valueNode is XmlAttribute ? valueNode.Value : valueNode.InnerText;
							property.SetValue(instance, converter.ConvertFromString(text), null);
						}
						else
						{
							if (propertyXPath.fallback != null)
							{
								property.SetValue(instance, converter.ConvertFromString(propertyXPath.fallback), null);
							}
						}
					}
				}
				instances.Add(instance);
			}
			return instances.ToArray();
		}
		public void Template(Type templateType)
		{
			this.prefix = "p";
			this.xpath = "//" + this.prefix + ":" + templateType.Name;
			this.classType = templateType;
			this.propertyXPaths.Clear();
			foreach (PropertyInfo propertyInfo in templateType.GetProperties())
			{
				if (propertyInfo.GetIndexParameters().Length == 0)
				{
					this.propertyXPaths.Add(new XPathProperty
					{
						xpath = "@" + propertyInfo.Name,
						property = propertyInfo.Name
					});
				}
			}
		}
		public void Serialize(string xpathFile)
		{
			// FileMode.Create replaces an existing file.
			using (Stream stream = new FileStream(xpathFile, FileMode.Create))
			{
				using (XmlTextWriter xmlTextWriter = new XmlTextWriter(stream, Encoding.UTF8))
				{
					xmlTextWriter.Formatting = Formatting.Indented;
					XmlSerializer xmlSerializer = new XmlSerializer(typeof(XPathObject));
					xmlSerializer.Serialize(xmlTextWriter, this);
				}
			}
		}
		public void Deserialize(string xpathFile)
		{
			using (FileStream fileStream = new FileStream(xpathFile, FileMode.Open))
			{
				using (XmlReader xmlReader = XmlReader.Create(fileStream))
				{
					XmlSerializer xmlSerializer = new XmlSerializer(typeof(XPathObject));
					// XmlSerializer builds a new object, so its fields are copied onto this
					// instance.
					if (xmlSerializer.Deserialize(xmlReader) is XPathObject loaded)
					{
						this.prefix = loaded.prefix;
						this.xpath = loaded.xpath;
						this.classType = loaded.classType;
						this.propertyXPaths = loaded.propertyXPaths;
					}
				}
			}
		}
		public override string ToString()
		{
			return string.Format("{0}=>{1}", this.xpath ?? "", this.classType?.FullName ?? "");
		}
		public XPathObject(string xpathFile) : this()
		{
			this.Deserialize(xpathFile);
		}
		public XPathObject()
		{
			this.prefix = "p";
			this.propertyXPaths = new List<XPathProperty>();
		}
	}
}
