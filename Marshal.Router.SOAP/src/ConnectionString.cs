/*
 * Parses a semicolon-separated connection string and exposes the results as read-only properties.
 * The first segment is the service URL and the remaining segments are key=value settings. The
 * URL's extension picks the proxy flavour, and an explicit provider or type key can override it.
 * The three-argument constructor runs the parser first, then lets a separate user ID and password
 * replace the parsed credentials.
 */
using System;
using System.Linq;

namespace Marshal.Router.SOAP
{
    public class ConnectionString
    {
        private Uri _url;
        /// <summary>
        /// Stays at its default, SOAP, when the URL ends in neither .asmx nor .svc and no provider
        /// or type key is given.
        /// </summary>
        private DynamicType _provider;
        private string _domain;
        private string _uid;
        private string _pwd;
        private string _schema;

        public enum DynamicType
        {
            SOAP,
            WCF
        }

        public Uri URL { get { return _url; } }
        public DynamicType Provider { get { return _provider; } }
        public string Domain { get { return _domain; } }
        public string UID { get { return _uid; } }
        public string PWD { get { return _pwd; } }
        public string Schema { get { return _schema; } }

        /// <summary>
        /// Both UID and PWD must be non-empty; Domain is optional and plays no part here.
        /// </summary>
        public bool HasCredentials()
        {
            return !string.IsNullOrEmpty(UID) && !string.IsNullOrEmpty(PWD);
        }

        public ConnectionString(string connectionString)
        {
            var properties = connectionString.Split(';');
            // The first segment must be an absolute URI, otherwise the Uri constructor throws and
            // no object is built.
            _url = new Uri(properties[0]);

            //From URI, get the proxy type
            if (_url.ToString().EndsWith(".asmx", StringComparison.InvariantCultureIgnoreCase))
            {
                _provider = DynamicType.SOAP;
            }
            else if (_url.ToString().EndsWith(".svc", StringComparison.InvariantCultureIgnoreCase))
            {
                _provider = DynamicType.WCF;
            }

            //From ConnectionString, get the parameters
            for (int index = 1; index < properties.Length; index++)
            {
                // Splitting into at most two parts keeps any further '=' inside the value, so
                // "pwd=a=b" yields "a=b". Segments with no '=' are skipped and unknown keys are
                // ignored. Keys match case-insensitively, and a repeated key keeps its last value.
                var parameters = properties[index].Split(new char[] { '=' }, 2);
                if (parameters.Length == 2)
                {
                    if (string.Compare(parameters[0], "uid", true) == 0)
                    {
                        _uid = parameters[1];
                    }
                    else if (string.Compare(parameters[0], "domain", true) == 0)
                    {
                        _domain = parameters[1];
                    }
                    else if (string.Compare(parameters[0], "pwd", true) == 0)
                    {
                        _pwd = parameters[1];
                    }
                    else if (string.Compare(parameters[0], "schema", true) == 0)
                    {
                        _schema = parameters[1];
                    }
                    else if(string.Compare(parameters[0], "provider", true) == 0 || string.Compare(parameters[0], "type", true) == 0)
                    {
                        // Upper-casing lets "wcf" match WCF; a name that is not a DynamicType
                        // member makes Enum.Parse throw.
                        _provider = (DynamicType)Enum.Parse(typeof(DynamicType), parameters[1].ToUpper());
                    }
                }
            }
        }

        /// <summary>
        /// The string parser runs first, so a non-empty userID or password here replaces any uid,
        /// domain or pwd taken from the string.
        /// </summary>
        public ConnectionString(string connectionString, string userID, string password)
            : this(connectionString)
        {
            if(!string.IsNullOrEmpty(userID))
            {
                if (userID.Contains("\\"))
                {
                    var uName = userID.Split('\\'); //DOMAIN\USER

                    // "CORP\svc" gives domain CORP and uid svc; with more backslashes only the
                    // first two parts are kept.
                    _domain = uName.Length > 0 ? uName[0] : string.Empty;
                    _uid = uName.Length > 1 ? uName[1] : string.Empty;
                }
                else
                {
                    _uid = userID;
                }
            }

            if(!string.IsNullOrEmpty(password))
            {
                _pwd = password;
            }
        }
    }
}
