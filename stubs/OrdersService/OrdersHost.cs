// Stand-in for the hosts of the web services that Marshal SOAP Router calls: serves Orders as an
// .asmx-style SOAP service through HttpListener and as a WCF service through ServiceHost.
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text;
using System.Threading;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Serialization;

namespace OrdersService
{
	public class OrdersHost : IDisposable
	{
		private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
		private readonly string _soapUrl;
		private readonly HttpListener _listener = new HttpListener();
		private readonly ServiceHost _wcfHost;

		/// <summary>
		/// soapUrl is the .asmx address, such as http://127.0.0.1:8090/Orders.asmx; wcfUrl the WCF
		/// one, such as http://127.0.0.1:8091/Orders.svc, whose Orders endpoint is wcfUrl/basic.
		/// </summary>
		public OrdersHost(string soapUrl, string wcfUrl)
		{
			this._soapUrl = soapUrl;
			this._listener.Prefixes.Add(new Uri(soapUrl).GetLeftPart(UriPartial.Authority) + "/");
			this._listener.Start();
			new Thread(this.Listen) { IsBackground = true }.Start();

			this._wcfHost = new ServiceHost(typeof(Orders), new Uri(wcfUrl));
			this._wcfHost.AddServiceEndpoint(typeof(IOrders), new BasicHttpBinding(), wcfUrl + "/basic");
			this._wcfHost.AddServiceEndpoint(typeof(IMetadataExchange), MetadataExchangeBindings.CreateMexHttpBinding(), "");
			this._wcfHost.Open();
		}

		public void Dispose()
		{
			this._listener.Close();
			this._wcfHost.Close();
		}

		private void Listen()
		{
			while (this._listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = this._listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				using (HttpListenerResponse response = context.Response)
				{
					if (context.Request.HttpMethod == "GET" && string.Compare(context.Request.Url.Query, "?wsdl", true) == 0)
					{
						response.ContentType = "text/xml; charset=utf-8";
						this.Wsdl().Write(response.OutputStream);
					}
					else if (context.Request.HttpMethod == "POST")
					{
						this.Call(context.Request.InputStream, response);
					}
					else
					{
						response.StatusCode = 404;
					}
				}
			}
		}

		private System.Web.Services.Description.ServiceDescription Wsdl()
		{
			ServiceDescriptionReflector reflector = new ServiceDescriptionReflector();
			reflector.Reflect(typeof(Orders), this._soapUrl);
			return reflector.ServiceDescriptions[0];
		}

		/// <summary>
		/// Runs the web method that the SOAP body names, reading its arguments and writing its result
		/// in the document/literal form that the WSDL gives.
		/// </summary>
		private void Call(Stream request, HttpListenerResponse response)
		{
			string body;
			try
			{
				XmlDocument envelope = new XmlDocument();
				envelope.Load(request);
				XmlNamespaceManager namespaces = new XmlNamespaceManager(envelope.NameTable);
				namespaces.AddNamespace("soap", SoapNamespace);
				XmlElement call = (XmlElement)envelope.SelectSingleNode("/soap:Envelope/soap:Body/*", namespaces);
				MethodInfo method = typeof(IOrders).GetMethod(call.LocalName);
				if (method == null)
				{
					throw new InvalidOperationException("Unknown web method " + call.LocalName);
				}
				XmlReflectionImporter importer = new XmlReflectionImporter();
				XmlMembersMapping input = importer.ImportMembersMapping(method.Name, Orders.Namespace, Array.ConvertAll(method.GetParameters(), p => new XmlReflectionMember { MemberName = p.Name, MemberType = p.ParameterType }), true);
				XmlMembersMapping output = importer.ImportMembersMapping(method.Name + "Response", Orders.Namespace, new[] { new XmlReflectionMember { MemberName = method.Name + "Result", MemberType = method.ReturnType } }, true);
				XmlSerializer[] serializers = XmlSerializer.FromMappings(new XmlMapping[] { input, output });
				object[] args = (object[])serializers[0].Deserialize(new XmlNodeReader(call));
				object result = method.Invoke(new Orders(), args);
				StringWriter text = new StringWriter();
				using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
				{
					serializers[1].Serialize(writer, new object[] { result });
				}
				body = text.ToString();
			}
			catch (Exception ex)
			{
				response.StatusCode = 500;
				Exception cause = ex.InnerException ?? ex;
				body = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + System.Security.SecurityElement.Escape(cause.Message) + "</faultstring></soap:Fault>";
			}
			response.ContentType = "text/xml; charset=utf-8";
			byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNamespace + "\"><soap:Body>" + body + "</soap:Body></soap:Envelope>");
			response.OutputStream.Write(bytes, 0, bytes.Length);
		}
	}
}
