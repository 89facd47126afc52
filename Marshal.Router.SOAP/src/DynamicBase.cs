/*
 * Holds the connection and the proxy target shared by the SOAP and WCF adapters. Subclasses fill
 * _target in their constructors, and the virtual service, method and invoke members throw
 * NotSupportedException unless overridden.
 */
using System.Collections.Generic;
using System.Reflection;
using System;

namespace Marshal.Router.SOAP
{
    public class DynamicBase
    {
		protected ConnectionString _cs;
        /// <summary>
        /// A process-wide cache shared by every subclass and keyed by URL string, so each service
        /// URL is imported and compiled once.
        /// </summary>
        protected static Dictionary<string, UriTarget> _uris = new Dictionary<string, UriTarget>();
        protected UriTarget _target;
        
		public Uri URI { get { return _cs.URL;  } }
		public UriTarget Target{ get { return _target;  } }

        public virtual List<string> AvailableServices()
		{
			throw new NotSupportedException();
		}
		
		public List<Type> ExportedTypes()
		{
			return new List<Type>(_target.Proxy.GetExportedTypes());
		}
		
		public virtual List<MethodInfo> AvailableMethods(string serviceName)
		{
			throw new NotSupportedException();
		}

        public virtual object InvokeMethod(string serviceName, string methodName, object[] args)
		{
			throw new NotSupportedException();
		}
		
		public DynamicBase(ConnectionString connection)
		{
            _cs = connection;
		}

        public class UriTarget
        {
            /// <summary>
            /// A ServiceDescription for SOAP targets, and a contract-name-to-endpoints dictionary
            /// for WCF targets.
            /// </summary>
            public object Description { get; set; }
            public Assembly Proxy { get; set; }
        }
    }
}
