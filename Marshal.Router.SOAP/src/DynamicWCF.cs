/*
 * Downloads a WCF service's metadata over HTTP GET, generates contract and client types from it,
 * compiles them in memory and calls operations through the generated client. The constructor
 * builds the cached target, whose description maps each contract name to its imported endpoints.
 * It also applies any matching binding configuration from the application config to those
 * endpoints. AvailableServices and AvailableMethods read that map. InvokeMethod creates a client
 * per call, sets Windows credentials, opens it, invokes the method, and then closes or aborts it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Web.Services.Description;
using System.Net;
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Linq;
using System.ServiceModel.Configuration;
using System.Configuration;
using System.Diagnostics;

namespace Marshal.Router.SOAP
{
    public class DynamicWCF : DynamicBase
    {
        /// <summary>
        /// Built only when both user ID and password are present, and applied per call as the
        /// Windows client credential.
        /// </summary>
        private NetworkCredential _credential;

        public DynamicWCF(ConnectionString connection)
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
                // Uses the same cache and lock as DynamicSOAP, so a URL already imported by either
                // adapter is reused without fetching metadata again.
                if (_uris.ContainsKey(URI.ToString()))
                {
                    _target = _uris[URI.ToString()];
                }
                else
                {
                    //Import
                    MetadataExchangeClient mexClient = new MetadataExchangeClient(new Uri(URI.ToString() + "?wsdl"), MetadataExchangeClientMode.HttpGet);
                    // Following references pulls in the schemas and other documents the WSDL
                    // imports, so the importer sees complete type definitions.
                    mexClient.ResolveMetadataReferences = true;
                    MetadataSet metaDocuments = mexClient.GetMetadata();

                    WsdlImporter wsdlImporter = new WsdlImporter(metaDocuments);

                    // Contracts become generated interface and client types, and endpoints supply
                    // the binding and address each client will be built with.
                    Collection<ContractDescription> allContracts = wsdlImporter.ImportAllContracts();
                    var serviceEndpoints = wsdlImporter.ImportAllEndpoints();

                    var generator = new ServiceContractGenerator();
                    var endpoints = new Dictionary<string, IEnumerable<ServiceEndpoint>>();

                    foreach (ContractDescription contract in allContracts)
                    {
                        // Looping on the contracts to generate
                        generator.GenerateServiceContractType(contract);

                        // Each contract name keeps only the endpoints of that contract, and if two
                        // contracts share a name the later one overwrites the entry. A contract
                        // with no endpoints gets an empty list, which makes the First calls in the
                        // methods below throw for it.
                        endpoints[contract.Name] = serviceEndpoints.Where(se => se.Contract.Name == contract.Name).ToList();
                    }

                    // Any generator error aborts before compiling, and nothing is cached, so a
                    // later constructor retries.
                    if (generator.Errors.Count != 0)
                        throw new Exception("Error reading WSDL.");

                    // Compile the code into an assembly
                    var codeGeneratorOptions = new System.CodeDom.Compiler.CodeGeneratorOptions();
                    codeGeneratorOptions.BracingStyle = "C";

                    System.CodeDom.Compiler.CodeDomProvider codeDomProvider = System.CodeDom.Compiler.CodeDomProvider.CreateProvider("C#");
                    System.CodeDom.Compiler.CompilerParameters compilerParameters = new System.CodeDom.Compiler.CompilerParameters(
                        new string[]
                        {
                            "System.dll",
                            "System.ServiceModel.dll",
                            "System.Runtime.Serialization.dll"
                        });

                    // The assembly is compiled into memory only, with references to the three
                    // framework libraries the generated WCF code needs.
                    compilerParameters.GenerateInMemory = true;
                    System.CodeDom.Compiler.CompilerResults results = codeDomProvider.CompileAssemblyFromDom(compilerParameters, generator.TargetCompileUnit);

                    if (results.Errors.Count > 0)
                        throw new Exception("Compilation error");

                    // Configuration is applied to the endpoint bindings once, at import, so every
                    // later call for this URL reuses the adjusted bindings.
                    foreach (var key in endpoints)
                    {
                        foreach (var endpoint in key.Value)
                        {
                            ApplyConfiguration(endpoint);
                        }
                    }

                    // Description holds the contract-to-endpoints map rather than a
                    // ServiceDescription, which is what the casts in the methods below expect.
                    _target = new UriTarget() { Description = endpoints, Proxy = results.CompiledAssembly };

                    _uris.Add(URI.ToString(), _target);
                }
            }
        }

        /// <summary>
        /// Returns the contract names, which serve as the serviceName argument of AvailableMethods
        /// and InvokeMethod.
        /// </summary>
        public override List<string> AvailableServices()
        {
            var services = new List<string>();

            //Get the services
            foreach (var operation in (_target.Description as Dictionary<string, IEnumerable<ServiceEndpoint>>).Keys)
            {
                services.Add(operation);
            }

            return services;
        }

        public override List<MethodInfo> AvailableMethods(string serviceName)
        {
            var methods = new List<MethodInfo>();

            // Takes the operation list from the first endpoint's contract and looks up each
            // operation by name on the exported type named after the contract. GetMethod gives
            // null for an operation without a same-named method.
            foreach(var method in (_target.Description as Dictionary<string, IEnumerable<ServiceEndpoint>>)[serviceName].First().Contract.Operations)
            {
                methods.Add(ExportedTypes().Find(t => t.Name == serviceName).GetMethod(method.Name));
            }

            return methods;
        }
		
        public override object InvokeMethod(string serviceName, string methodName, object[] args)
        {
            //Create an instance of the WCF proxy
            Type proxyType = _target.Proxy.GetTypes().First(t => t.IsClass && t.GetInterface(serviceName) != null && t.GetInterface(typeof(ICommunicationObject).Name) != null);

            // The proxy type chosen above is the first class implementing both the interface named
            // serviceName and ICommunicationObject; First throws if there is none. The client is
            // built from the first endpoint's binding and address, so any other endpoints for the
            // contract go unused by calls.
            var endpoint = (_target.Description as Dictionary<string, IEnumerable<ServiceEndpoint>>)[serviceName].First();
            
            // Binding and address are passed to the generated client's two-argument constructor,
            // and the type name is matched case-sensitively.
            object soapClient = _target.Proxy.CreateInstance(proxyType.Name, false, System.Reflection.BindingFlags.CreateInstance, null, new object[] { endpoint.Binding, endpoint.Address }, System.Globalization.CultureInfo.CurrentCulture, null);

            // apply credentials
            SetCredentials(soapClient);


            //Execute the method
            try
            {
                // Credentials were set just before this so they are in place when the channel
                // opens. Opening shares the try with the invoke, so a failure in either still
                // closes the client.
                OpenConnection(soapClient);
                // GetMethod by name alone throws AmbiguousMatchException for an overloaded name
                // and yields null for an unknown one; both end in the catch.
                var retVal = soapClient.GetType().GetMethod(methodName).Invoke(soapClient, args);

                CloseConnection(soapClient);

                return retVal;
            }
            catch (Exception ex)
            {
                CloseConnection(soapClient);

                throw ex;
            }
         }

        // Open the soap client
        protected void OpenConnection(object soapClient)
        {
            (soapClient as ICommunicationObject).Open();
        }

        // Close the soap client
        protected void CloseConnection(object soapClient)
        {
            var comm = (soapClient as ICommunicationObject);

            // Close fails on a faulted client, so Abort then tears it down without the graceful
            // exchange. Errors from Abort are swallowed so the caller sees the call's own result
            // or exception.
            try
            {
                comm.Close();
            }
            catch (Exception)
            {
                try
                {
                    comm.Abort();
                }
                catch (Exception) { }
            }
        }

        // Try to set credentials if the soap client supports it
        protected void SetCredentials(object soapClient)
        {
            try
            {
                // Only the Windows credential is set, and only when the client exposes a
                // ClientCredentials property with a Windows section. Any failure is logged and the
                // call proceeds without credentials.
                if (soapClient != null && _credential != null)
                {
                    var credentials = soapClient.GetType().GetProperty("ClientCredentials").GetValue(soapClient, null) as ClientCredentials;
                    if (credentials != null && credentials.Windows != null)
                    {
                        credentials.Windows.ClientCredential = _credential;
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogger.Log("Failed to set credentials" + "\r\n\r\n" + ex.Message, EventLogEntryType.Error);
            }
        }

        // Apply default configurations for non-configured services
        protected void ApplyConfiguration(ServiceEndpoint se)
        {
            try
            {
                // Reads binding settings from the application's configuration file; with no
                // bindings section the endpoint keeps its imported settings.
                var bindingsSection = ConfigurationManager.GetSection("system.serviceModel/bindings") as BindingsSection;

                if (bindingsSection != null)
                {
                    foreach (var bindingCollection in bindingsSection.BindingCollections)
                    {
                        // Only collections for the binding's exact runtime type are considered.
                        if (se.Binding.GetType() == bindingCollection.BindingType)
                        {
                            IBindingConfigurationElement defaultConfig = null;
                            // For a BasicHttpBinding this looks for a configured binding named
                            // "Default_BasicHttpBinding".
                            var defaultConfigName = "Default_" + bindingCollection.BindingType.Name;

                            foreach (var bindingConfig in bindingCollection.ConfiguredBindings)
                            {
                                // A configured binding whose name equals the imported binding's
                                // name wins at once. The default is applied only after the scan
                                // finds no such match.
                                if (bindingConfig.Name == se.Binding.Name)
                                {
                                    bindingConfig.ApplyConfiguration(se.Binding);
                                    return;
                                }
                                else if (bindingConfig.Name == defaultConfigName)
                                {
                                    defaultConfig = bindingConfig;
                                }
                            }

                            if (defaultConfig != null)
                            {
                                defaultConfig.ApplyConfiguration(se.Binding);
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged rather than thrown, so one bad configuration does not stop
                // the import.
                EventLogger.Log("Failed to apply configuration for service endpoint: " + se.Name + "\r\n\r\n" + ex.Message, EventLogEntryType.Error);
            }
        }
  }
}
