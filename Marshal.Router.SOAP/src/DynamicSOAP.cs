/*
 * Fetches a service's WSDL, generates and compiles a client proxy assembly for it at run time, and
 * invokes proxy methods by name. The constructor fills the shared cache on the first use of a URL
 * and reuses the cached target afterwards. AvailableServices reads the parsed description, while
 * AvailableMethods and InvokeMethod reflect over the compiled proxy types. Each call to
 * InvokeMethod creates, configures and disposes its own proxy instance.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Web.Services.Description;
using System.Xml;
using System.Net;
using System;
using System.Web.Services.Protocols;
using System.Linq;
using Marshal.Router.SOAP.Properties;

namespace Marshal.Router.SOAP
{
    /// <summary>
    /// Manages connections to SOAP webservices
    /// </summary>
    public class DynamicSOAP : DynamicBase
    {
        /// <summary>
        /// Built only when both user ID and password are present; it is used for the WSDL download
        /// on first import and for each call.
        /// </summary>
        private NetworkCredential _credential;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Marshal.Router.SOAP.DynamicSOAP"/> class.
		/// </summary>
        /// <param name="connection"></param>
        /// <exception cref="Exception">Error Reading WSDL</exception>
        public DynamicSOAP(ConnectionString connection)
            : base(connection)
        {
            //If has credentials, create a NetworkCredential object
            if (_cs.HasCredentials())
            {
                _credential = !string.IsNullOrEmpty(_cs.Domain) ? new NetworkCredential(_cs.UID, _cs.PWD, _cs.Domain) : new NetworkCredential(_cs.UID, _cs.PWD);
            }

            //Reuse singleton pattern
            lock (typeof(DynamicBase))
            {
                // The check and the add below run under a lock on the DynamicBase type, which
                // DynamicWCF also takes, so concurrent constructors cannot import the same URL
                // twice or make Add throw on a duplicate key.
                if (_uris.ContainsKey(URI.ToString()))
                {
                    // A cached target is reused even if it was built under other credentials; this
                    // instance's own credential still applies to its calls.
                    _target = _uris[URI.ToString()];
                }
                else
                {
                    XmlReader sourceDescription = null;

                    // With credentials, an XmlUrlResolver carries them so the "?wsdl" request can
                    // authenticate. Otherwise a plain reader with DTD processing prohibited is
                    // used.
                    if (_credential != null)
                    {
                        XmlUrlResolver resolver = new XmlUrlResolver();
                        resolver.Credentials = _credential;
                        XmlReaderSettings settings = new XmlReaderSettings();
                        settings.XmlResolver = resolver;

                        sourceDescription = XmlReader.Create(URI.ToString() + "?wsdl", settings);
                    }
                    else
                    {
                        sourceDescription = new XmlTextReader(URI.ToString() + "?wsdl") { DtdProcessing = DtdProcessing.Prohibit };
                    }

                    using (sourceDescription)
                    if (ServiceDescription.CanRead(sourceDescription))
                    {
                        ServiceDescription description = ServiceDescription.Read(sourceDescription);
                        ServiceDescriptionImporter importer = new ServiceDescriptionImporter();
                        // "Soap" selects the SOAP 1.1 binding in the WSDL, and Client style yields
                        // proxy classes derived from SoapHttpClientProtocol rather than server
                        // stubs.
                        importer.ProtocolName = "Soap";
                        importer.AddServiceDescription(description, null, null);
                        importer.Style = ServiceDescriptionImportStyle.Client;
                        importer.CodeGenerationOptions = System.Xml.Serialization.CodeGenerationOptions.GenerateProperties;
                        // The namespace is left unnamed, so the generated types sit in the global
                        // namespace and InvokeMethod can create them by their bare service name.
                        var nameSpace = new System.CodeDom.CodeNamespace();
                        var unit = new System.CodeDom.CodeCompileUnit();
                        unit.Namespaces.Add(nameSpace);
                        var response = importer.Import(nameSpace, unit);
                        // Import returns warning flags; zero means a clean import, and any warning
                        // is treated as an invalid WSDL.
                        if (response == 0)
                        {
                            var provider = System.CodeDom.Compiler.CodeDomProvider.CreateProvider("CSharp");
                            var compilerparams = new System.CodeDom.Compiler.CompilerParameters(new string[] { "System.Web.Services.dll", "System.Xml.dll" });
                            var cr = provider.CompileAssemblyFromDom(compilerparams, unit);
                            if (cr.Errors.Count > 0)
                                throw new Exception("Compilation Error");

                            _target = new UriTarget() { Proxy = cr.CompiledAssembly, Description = description };
                            
                            // Only a fully compiled target is cached. Each failure path throws
                            // before this line, so a later constructor for the same URL retries
                            // the import.
                            _uris.Add(URI.ToString(), _target);
                        }
                        else
                        {
                            throw new Exception("Invalid WSDL");
                        }
                    }
                    else
                    {
                        throw new Exception("Error Reading WSDL");
                    }
                }
            }
        }

        /// <summary>
        /// Gets the available services for url.
        /// </summary>
        /// <returns></returns>
        public override List<string> AvailableServices()
		{
			// Lists the service element names from the WSDL description cached for this URL.
			var services = new List<string>();
			
			//Get the services
			foreach(Service service in (_target.Description as ServiceDescription).Services)
			{
				services.Add(service.Name);
			}

            return services;
		}
		
		/// <summary>
		/// Gets the exposed API. Use this list of available methods to pass to what ever method you are used to call.
		/// </summary>
		/// <returns></returns>
		public override List<MethodInfo> AvailableMethods(string serviceName)
		{
			//Get all allowed soap methods from proxy
			var methods = ExportedTypes().Find(t => t.Name == serviceName).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);

			// DeclaredOnly above limits the result to methods on the generated class, leaving out
			// members inherited from SoapHttpClientProtocol. If no exported type has the given
			// name, Find returns null and the GetMethods call throws.
			return new List<MethodInfo>(methods);
		}
		
		/// <summary>
		/// Invoke any call to the soap service here.
		/// </summary>
		/// <param name="methodName">Name of the method.</param>
		/// <param name="args">The arguments.</param>
		/// <returns></returns>
        public override object InvokeMethod(string serviceName, string methodName, object[] args)
		{
            // create the proxy instance
            var soapClient = _target.Proxy.CreateInstance(serviceName);

            // apply credentials
            try
            {
                // Timeout and credentials can only be set through the SoapHttpClientProtocol base,
                // whose Timeout is in milliseconds. If Assembly.CreateInstance found no such type
                // it returned null, and the GetType call below then throws inside the try, so the
                // error still reaches the caller.
                if (soapClient is SoapHttpClientProtocol)
                {
                    (soapClient as SoapHttpClientProtocol).Timeout = Settings.Default.SOAPTimeoutMS;
                    if (_credential != null)
                    {
                        (soapClient as SoapHttpClientProtocol).Credentials = _credential;
                    }
                }

                //Execute the method
                var retVal = soapClient.GetType().InvokeMember(methodName, System.Reflection.BindingFlags.InvokeMethod, null, soapClient, args);

                // InvokeMember binds by name and argument list, so args must fit a public method's
                // parameters. The proxy is disposed before returning here, or in the catch before
                // rethrowing.
                DisposeSoapClient(soapClient);

                return retVal;
            }
            catch(Exception ex)
            {
                DisposeSoapClient(soapClient);

                throw ex;
            }

		}
		
        // Dispose if the soap client
        protected void DisposeSoapClient(object soapClient)
        {
            // Null or non-protocol objects are ignored, and disposal errors are swallowed so they
            // do not replace the call's result or its original exception.
            if (soapClient is SoapHttpClientProtocol)
            {
                try
                {
                    (soapClient as SoapHttpClientProtocol).Dispose();
                }
                catch (Exception) { }
            }
        }
    }
}
