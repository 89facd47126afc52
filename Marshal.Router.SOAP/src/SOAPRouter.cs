/*
 * Serves one request per TCP connection: Run reads a single JSON line, passes it in turn to Echo,
 * Schema and Harvest, and each of these writes zero or more JSON lines back through the shared
 * writer. Schema lists the web-service methods reachable through the connection string as tables,
 * and the readable properties of their return types as columns. Harvest reads a SQL-like
 * statement, turns the FROM target into a service and method, calls that method, and streams the
 * result back as one JSON line per row. A blank line ends the response, and Dispose closes the
 * socket whatever happened before.
 */
using System;
using System.Net.Sockets;
using Marshal.Router.SQLParser;
using R2B.JSON;
using System.Globalization;
using System.Reflection;
using System.IO;
using System.Text;
using System.Data;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Marshal.Router.SOAP
{
    /// <summary>
    /// Implementation of the router class for SOAP and WCF services
    /// </summary>
    public class SOAPRouter : IRouter, IDisposable
    {
        /// <summary>
        /// Connection state is shared by Run and the three handlers. Client must be set before Run
        /// is called, and the writer exists only while Run is executing.
        /// </summary>
        TcpClient _client = null;
        StreamReader _reader = null;
        StreamWriter _writer = null;
        NetworkStream _stream = null;
        ReportStatus _statusCB = null;
        // Selected columns find their property in any letter case
        const BindingFlags ColumnBinding = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;


        /// <summary>
        /// TCP socket
        /// </summary>
        /// <value>TCP socket</value>
        public TcpClient Client { get => _client; set => _client = value; }


        /// <summary>
        /// Callback method for status messages
        /// </summary>
        /// <value>Callback method for status messages</value>
        public ReportStatus StatusCallback { get => _statusCB; set => _statusCB = value; }


        /// <summary>
        /// Main method
        /// </summary>
        public void Run()
        {
            // Errors from Echo or Schema reach this outer catch and are only logged, so the caller
            // gets no blank terminator line in that case; Harvest catches its own errors and
            // reports them to the caller instead.
            try
            {
                _stream = Client.GetStream();
                _reader = new StreamReader(_stream, Encoding.UTF8);
                // AutoFlush sends each WriteLine to the socket at once, so the caller can consume
                // rows as they are produced rather than after the whole response.
                _writer = new StreamWriter(_stream, new UTF8EncodingWithoutPreamble());
                _writer.AutoFlush = true;

                // The request is exactly one line of JSON. Any further lines are not read as
                // requests.
                JSONObject request = new JSONObject(_reader.ReadLine());

                // All three handlers see the same request and each checks for its own keys, so one
                // request can, for example, both echo and ask for the schema; the order of their
                // output lines follows this call order.
                Echo(request);
                Schema(request);
                Harvest(request);

                // Send a blank line to mark the end of the response
                _writer.WriteLine("");

                // Force reading the input in case it has some buffered data waiting
                try { _reader.ReadLine(); } catch(Exception) { }
            }
            catch (Exception ex)
            {
                // Only the message is logged here, without a stack trace, unlike the detailed text
                // Harvest builds.
                EventLogger.Log(ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            finally
            {
                // Disposal happens here, so a router instance serves a single connection; after
                // Run returns, Client is null.
                Dispose();
            }
        }


        /// <summary>
        /// Clean-up after execution
        /// </summary>
        public void Dispose()
        {
            // Each resource is set to null after closing, so calling Dispose again, for example
            // from a using block after Run, does nothing.
            if (_stream != null)
            {
                _stream.Close();
                _stream = null;
            }
            if (_client != null)
            {
                _client.Close();
                _client = null;
            }
        }


        /// <summary>
        /// Block that is used to test that the connection works properly
        /// </summary>
        /// <param name="requestJson">The requested action</param>
        private void Echo(JSONObject requestJson)
        {
            // See what the requester wants
            if (requestJson != null && requestJson.Opt("echo") != null)
            { 
                // Whatever value sits under "echo" is written back as its JSON text on a line of
                // its own.
                _writer.WriteLine(requestJson.Opt("echo").ToString());
            }
        }


        /// <summary>
        /// Reports the schema information
        /// </summary>
        /// <param name="requestJson">The requested action</param>
        private void Schema(JSONObject requestJson)
        {
            // See what the requester wants
            if (requestJson != null && 
                requestJson.Opt("connectionstring") != null && 
                requestJson.Opt("schema") != null)
            {
                // Both "connectionstring" and "schema" must be present. The "schema" object holds
                // the flags and the optional filters below; an absent filter means no filtering.
                JSONObject schema = requestJson.GetJSONObject("schema");

                // Missing flags default to false, so by default tables and columns are listed and
                // the misc block is left out.
                bool omitTables = schema.OptBoolean("omit_tables") ?? false;
                bool omitColumns = schema.OptBoolean("omit_columns") ?? false;
                bool misc = schema.OptBoolean("emit_misc") ?? false;
                string tableCat = schema.OptString("table_cat");
                string tableSchem = schema.OptString("table_schem");
                string tableName = schema.OptString("table_name");
                string tableType = schema.OptString("table_type");
                string columnName = schema.OptString("column_name");

                // The user and password fields are optional and are passed along beside the
                // connection string text.
                ConnectionString cs = new ConnectionString(requestJson.GetString("connectionstring"), requestJson.OptString("user"), requestJson.OptString("password"));
                // A fresh client is built for this request; its provider type comes from the
                // connection string.
                DynamicBase client = CreateClient(cs);
                JSONObject answerJson = new JSONObject();

                // When tables are omitted, the answer has no "tables" key at all rather than an
                // empty array.
                if (!omitTables)
                {
                    JSONArray tables = new JSONArray();
                    // Every method is reported as a TABLE, so a table_type filter that does not
                    // contain "TABLE" (case-insensitive), such as "VIEW", yields an empty list.
                    if (string.IsNullOrEmpty(tableType) || tableType.ToUpper().Contains("TABLE"))
                    { 
                        client.AvailableServices().ForEach(service =>
                        {
                            // A service name plays the role of the schema; the match is
                            // case-insensitive, so "weather" selects service "Weather".
                            if (string.IsNullOrEmpty(tableSchem) || string.Compare(tableSchem, service, true) == 0)
                            { 
                                client.AvailableMethods(service).ForEach(mi =>
                                {
                                    // Each method of the service becomes one table row, filtered
                                    // by name without regard to case.
                                    if (string.IsNullOrEmpty(tableName) || string.Compare(tableName, mi.Name, true) == 0)
                                    { 
                                        // https://docs.microsoft.com/en-us/dotnet/api/system.data.idbconnection.getschema
                                        JSONObject table = new JSONObject();
                                        // The keys follow the table schema layout of ADO.NET
                                        // GetSchema, with empty strings where a web service has no
                                        // matching value.
                                        table.Put("table_cat", "");
                                        table.Put("table_schem", service);
                                        table.Put("table_name", mi.Name);
                                        table.Put("table_type", "TABLE");
                                        table.Put("remarks", "");
                                        table.Put("type_cat", "");
                                        table.Put("type_schem", service);
                                        table.Put("type_name", "TABLE");
                                        table.Put("self_referencing_col_name", "");
                                        table.Put("ref_generation", "");

                                        // Report columns
                                        if (!omitColumns)
                                        { 
                                            // The ordinal counts only the columns that are
                                            // actually emitted, so filtering by column_name yields
                                            // ordinal 1 for the single column that matches.
                                            JSONArray columns = new JSONArray();
                                            if (mi.ReturnType != null)
                                            { 
                                                int ordinal = 1;
                                                // A scalar, string or byte-array return value is one
                                                // column named ReturnValue; any other type is broken
                                                // into its properties.
                                                if (mi.ReturnType.IsValueType || mi.ReturnType == typeof(string) || mi.ReturnType == typeof(byte[]))
                                                {
                                                    columns.Put(ColumnToSchema(service, mi, null, ordinal++));
                                                }
                                                else
                                                {
                                                    // For an array return type the columns come from the
                                                    // element type, so a method returning Person[] lists
                                                    // the properties of Person.
                                                    List<PropertyInfo> vars = new List<PropertyInfo>(mi.ReturnType.IsArray ? mi.ReturnType.GetElementType().GetProperties() : mi.ReturnType.GetProperties());
                                                    vars.ForEach(pi =>
                                                    {
                                                        // Indexers and write-only properties are skipped
                                                        // because they cannot be read as a plain column
                                                        // value; Harvest's "*" expansion uses the same rule.
                                                        if (pi.GetIndexParameters().Length == 0 && pi.CanRead)
                                                        {
                                                            if (string.IsNullOrEmpty(columnName) || string.Compare(columnName, pi.Name, true) == 0)
                                                            { 
                                                                columns.Put(ColumnToSchema(service, mi, pi, ordinal++));
                                                            }
                                                        }
                                                    });
                                                }
                                            }
                                            table.Put("columns", columns);
                                        }

                                        tables.Put(table);
                                    }
                                });
                            }
                        });
                    }
                    // The whole answer, tables and misc, goes out as a single JSON line.
                    answerJson.Put("tables", tables);
                }

                if (misc)
                {
                    JSONObject miscJson = new JSONObject();
                    miscJson.Put("database_major_version", 1);
                    miscJson.Put("database_minor_version", 0);
                    // The product name reported is the service URL from the connection string, and
                    // the version numbers are fixed.
                    miscJson.Put("database_product_name", cs.URL.ToString());
                    miscJson.Put("database_product_version", "1.0");
                    miscJson.Put("driver_major_version", 1);
                    miscJson.Put("driver_minor_version", 0);
                    miscJson.Put("driver_name", "Marshal.Router.SOAP");
                    miscJson.Put("driver_version", "1.0");
                    miscJson.Put("identifier_quote_string", "");
                    answerJson.Put("misc", miscJson);
                }

                _writer.WriteLine(answerJson.ToString());
            }
        }


        /// <summary>
        /// Harvest
        /// </summary>
        /// <param name="requestJson">The requested action</param>
        private void Harvest(JSONObject requestJson)
        {
            // Any failure in any statement stops processing of the remaining statements and is
            // reported as an "err" line; rows already written stay sent.
            try
            {
                // See what the requester wants
                if (requestJson != null &&
                requestJson.Opt("connectionstring") != null &&
                requestJson.Opt("statements") != null)
                {
                    ConnectionString cs = new ConnectionString(requestJson.GetString("connectionstring"), requestJson.OptString("user"), requestJson.OptString("password"));
                    // resultSetNo counts only statements that ask for a result, so it is the first
                    // number of every row index and the metadata index.
                    int resultSetNo = 0;

                    // Process all statements
                    foreach (JSONObject statementJson in requestJson.GetJSONArray("statements"))
                    {
                        // Columns are parsed only when "result" is present; without it the method
                        // is still invoked but nothing is written for that statement.
                        List<string> columns = new List<string>();
                        if (statementJson.Opt("result") != null)
                        {
                            // Everything between SELECT and FROM is split into tokens on commas
                            // and whitespace, so "SELECT Name, Age FROM Svc.GetPeople" gives
                            // ["Name", "Age"]. The greedy match runs to the last FROM in the text.
                            foreach (Match m in Regex.Matches(Regex.Match(statementJson.GetString("statement"), @"SELECT(.+)FROM", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups[1].Value, @"[^,\s]+"))
                            {
                                columns.Add(m.Value);
                            }
                        }

                        // Extract method name
                        Match tableMatch = Regex.Match(statementJson.GetString("statement"), @"FROM ([^\s]+)(\s+WHERE|\s*$)", RegexOptions.IgnoreCase);
                        // The table is the token after FROM, followed either by WHERE or by the
                        // end of the text; with no match the table name becomes empty.
                        string fullTable = tableMatch.Success && tableMatch.Groups.Count >= 2 ? tableMatch.Groups[1].Value.Trim() : "";
                        // Only a name with exactly one dot is split: "Svc.GetPeople" gives schema
                        // "Svc" and table "GetPeople", while "GetPeople" or "A.B.C" stay whole as
                        // the table with no schema.
                        string table = fullTable.Split('.').Length == 2 ? fullTable.Split('.')[1] : fullTable;
                        string schema = fullTable.Split('.').Length == 2 ? fullTable.Split('.')[0] : "";

                        // Extract arguments
                        SQLNameValue arguments = new SQLNameValue(statementJson);

                        // Execute
                        DynamicBase soapc = CreateClient(cs);
                        // With no schema part the first available service is used; otherwise the
                        // service name must match exactly, including case, unlike in Schema.
                        string service = soapc.AvailableServices().Find(s => string.IsNullOrEmpty(schema) || s == schema);
                        // The method name is also compared with case, so the statement must spell
                        // it as the service defines it.
                        MethodInfo mi = soapc.AvailableMethods(service).Find(i => string.Compare(i.Name, table) == 0);
                        // A lone "*" selects every property of the returned rows, as the schema lists them
                        if (columns.Count == 1 && columns[0] == "*" && !(mi.ReturnType.IsValueType || mi.ReturnType == typeof(string) || mi.ReturnType == typeof(byte[])))
                        {
                            // "*" is replaced by the names of every readable, non-indexed property
                            // of the row type, so the rows and metadata below deal only with real
                            // names. For a scalar return it stays "*", which still yields one
                            // value per column.
                            columns = new List<PropertyInfo>(mi.ReturnType.IsArray ? mi.ReturnType.GetElementType().GetProperties() : mi.ReturnType.GetProperties()).FindAll(pi => pi.GetIndexParameters().Length == 0 && pi.CanRead).ConvertAll(pi => pi.Name);
                        }
                        // Arguments are gathered in the order the method declares its parameters,
                        // each one resolved by parameter from the statement's arguments.
                        List<object> args = new List<object>();
                        foreach (ParameterInfo pi in mi.GetParameters())
                        {
                            args.Add(arguments.Val(pi));
                        }
                        // The method is called by service and method name on the client built for
                        // this statement.
                        object result = soapc.InvokeMethod(service, table, args.ToArray());

                        if (statementJson.Opt("result") != null)
                        {
                            // Ordinal mode applies only when result.mode is present and equals
                            // "ordinal" in any case; it changes row keys from column names to
                            // 1-based positions.
                            bool ordinalMode = !statementJson.GetJSONObject("result").IsNull("mode") && string.Compare(statementJson.GetJSONObject("result").GetString("mode"), "ordinal", true) == 0;
                            // A null result writes neither metadata nor rows, but the result set
                            // number still advances.
                            if (result != null)
                            {
                                // Metadata, when asked for, is written as one line before the rows
                                // of this result set and carries the same index.
                                if (statementJson.Opt("metadata") != null)
                                {
                                    JSONObject metadataJsonObject = new JSONObject();
                                    metadataJsonObject.Put("index", resultSetNo);
                                    JSONArray columnsJson = new JSONArray();
                                    foreach (string s in columns)
                                    {
                                        // For a scalar return every selected column describes the
                                        // same return value, named ReturnValue.
                                        if (mi.ReturnType.IsValueType || mi.ReturnType == typeof(string) || mi.ReturnType == typeof(byte[]))
                                        {
                                            columnsJson.Put(ColumnToMetadata(service, mi, null));
                                        }
                                        else
                                        {
                                            // Property lookup ignores case, so the metadata takes
                                            // the property's real name even when the statement
                                            // spelt it differently.
                                            columnsJson.Put(ColumnToMetadata(service, mi, mi.ReturnType.IsArray ? mi.ReturnType.GetElementType().GetProperty(s, ColumnBinding) : mi.ReturnType.GetProperty(s, ColumnBinding)));
                                        }
                                    }
                                    metadataJsonObject.Put("columns", columnsJson);
                                    _writer.WriteLine(metadataJsonObject.ToString());
                                }

                                // Three row shapes follow: a scalar gives one row, an array gives
                                // one row per element, and any other object gives one row from its
                                // properties.
                                if (mi.ReturnType.IsValueType || mi.ReturnType == typeof(string) || mi.ReturnType == typeof(byte[]))
                                {
                                    JSONObject rowJson = new JSONObject();
                                    foreach (string s in columns)
                                    {
                                        // A scalar has no properties, so every selected column
                                        // receives the whole result value.
                                        SetValue(rowJson, ordinalMode ? Ordinal(columns, s).ToString() : s, result);
                                    }

                                    JSONObject posVal = new JSONObject();
                                    // The index is [result set, row]; for example, the second
                                    // statement with a result, returning a scalar, writes index
                                    // [1, 0].
                                    posVal.Put("index", new JSONArray("[" + resultSetNo.ToString() + ", 0]"));
                                    posVal.Put("result", rowJson);
                                    if (ordinalMode)
                                    {
                                        posVal.Put("mode", "ordinal");
                                    }
                                    _writer.WriteLine(posVal.ToString());
                                }
                                else if (mi.ReturnType.IsArray)
                                {
                                    // Rows are indexed by their position in the returned array, so
                                    // an array of three elements writes rows [n, 0], [n, 1] and
                                    // [n, 2].
                                    for (long i = 0; i < (result as Array).LongLength; i++)
                                    {
                                        JSONObject rowJson = new JSONObject();
                                        foreach (string s in columns)
                                        {
                                            // Each column is read as a property of the element,
                                            // looked up without regard to case; in ordinal mode
                                            // the key is the column's position, e.g. "2" for Age
                                            // in ["Name", "Age"].
                                            SetValue(rowJson, ordinalMode ? Ordinal(columns, s).ToString() : s, mi.ReturnType.GetElementType().GetProperty(s, ColumnBinding).GetValue((result as Array).GetValue(i), null));
                                        }

                                        JSONObject posVal = new JSONObject();
                                        posVal.Put("index", new JSONArray("[" + resultSetNo.ToString() + ", " + i.ToString() + "]"));
                                        posVal.Put("result", rowJson);
                                        if (ordinalMode)
                                        {
                                            posVal.Put("mode", "ordinal");
                                        }
                                        _writer.WriteLine(posVal.ToString());
                                    }
                                }
                                else
                                {
                                    // A single object result becomes one row whose values are read
                                    // from its properties.
                                    JSONObject rowJson = new JSONObject();
                                    foreach (string s in columns)
                                    {
                                        SetValue(rowJson, ordinalMode ? Ordinal(columns, s).ToString() : s, mi.ReturnType.GetProperty(s, ColumnBinding).GetValue(result, null));
                                    }
                                    JSONObject posVal = new JSONObject();
                                    posVal.Put("index", new JSONArray("[" + resultSetNo.ToString() + ", 0]"));
                                    posVal.Put("result", rowJson);
                                    if (ordinalMode)
                                    {
                                        posVal.Put("mode", "ordinal");
                                    }
                                    _writer.WriteLine(posVal.ToString());
                                }
                            }
                            // The number advances for every statement with a result, even when the
                            // method returned null.
                            resultSetNo++;
                        }
                    }
                }
            } 
            catch (Exception ex)
            {
                // Writing the error can fail too, for example when the connection is gone, so that
                // failure is only logged.
                try
                {
                    string msg = ExceptionMesssage(ex, true, true, false);
                    EventLogger.Log(msg, System.Diagnostics.EventLogEntryType.Error);
                    // The error line carries the full text with stack trace and inner exceptions,
                    // plus the original request when there is one, so the caller can see which
                    // request failed.
                    JSONObject errJson = new JSONObject();
                    errJson.Put("err", msg);
                    if (requestJson != null)
                    {
                        errJson.Put("request", requestJson);
                    }
                    _writer.WriteLine(errJson.ToString());
                }
                catch (Exception ex2)
                {
                    EventLogger.Log(ExceptionMesssage(ex2, true, true, false), System.Diagnostics.EventLogEntryType.Error);
                }
            }
        }


        /// <summary>
        /// Gives the dynamic client appropriate for the provider selected in the connection string
        /// </summary>
        /// <param name="cs">A connection string object</param>
        /// <returns>The dynamic client</returns>
        private DynamicBase CreateClient(ConnectionString cs)
        {
            // Only SOAP and WCF providers are handled; any other provider value throws, and the
            // exception ends up in the caller's catch.
            if (cs.Provider == ConnectionString.DynamicType.SOAP)
            {
                return new DynamicSOAP(cs);
            }
            else if (cs.Provider == ConnectionString.DynamicType.WCF)
            {
                return new DynamicWCF(cs);
            }
            else
            {
                throw new NotSupportedException("Unspecified communication mechanism. One of type=SOAP and type=WCF must be specified in the connection string.");
            }
        }


        /// <summary>
        /// Find the ordinal (1-based position in column list) of a columnm
        /// </summary>
        /// <param name="columns">List of columns</param>
        /// <param name="column">The column</param>
        /// <returns>Column ordinal</returns>
        protected int Ordinal(List<string> columns, string column)
        {
            // The comparison ignores case and returns the first match, so with ["Name", "Age"] the
            // column "age" gives 2.
            for (int i = 0; i < columns.Count; i++)
            {
                if (string.Compare(columns[i], column, true) == 0)
                { 
                    return i + 1;
                }
            }
            // Zero means the column is not in the list.
            return 0;
        }


        /// <summary>
        /// Create JSON schema column node based on the column metadata
        /// </summary>
        /// <param name="service">Service name</param>
        /// <param name="mi">Method info</param>
        /// <param name="pi">Property info</param>
        /// <param name="ordinal">Ordinal</param>
        /// <returns>JSON schema column node</returns>
        protected JSONObject ColumnToSchema(string service, MethodInfo mi, PropertyInfo pi, int ordinal)
        {
            // The column type comes from the property, or from the method's return type when no
            // property is given for a scalar return.
            Type2ColumnType t2ct = new Type2ColumnType(pi != null ? pi.PropertyType : mi.ReturnType);
            
            // https://docs.microsoft.com/en-us/dotnet/api/system.data.idbconnection.getschema
            JSONObject column = new JSONObject();
            column.Put("table_cat", "");
            column.Put("table_schem", service);
            column.Put("table_name", mi.Name);
            column.Put("column_name", pi != null ? pi.Name : "ReturnValue");
            column.Put("data_type", t2ct.ColumnTypeInt);
            column.Put("type_name", t2ct.ColumnTypeName);
            column.Put("column_size", 0);
            column.Put("buffer_length", 0);
            // Only DECIMAL columns report decimal digits, fixed at 28; sizes and radix are
            // reported as zero.
            column.Put("decimal_digits", t2ct.ColumnTypeInt == (int)ColumnType.DECIMAL ? 28 : 0);
            column.Put("num_prec_radix", 0);
            column.Put("nullable", t2ct.IsNullable);
            column.Put("remarks", "");
            column.Put("column_def", "");
            column.Put("sql_data_type", t2ct.ColumnTypeInt);
            column.Put("sql_datetime_sub", 0);
            column.Put("char_octet_length", 0);
            // The ordinal is stored as text, not as a number.
            column.Put("ordinal_position", ordinal.ToString());
            column.Put("is_nullable", t2ct.IsNullable ? "yes" : "no");
            column.Put("scope_catalog", "");
            column.Put("scope_schema", service);
            column.Put("scope_table", mi.Name);
            column.Put("source_data_type", pi != null ? pi.PropertyType.FullName : mi.ReturnType.FullName);
            column.Put("is_autoincrement", "no");
            return column;
        }


        /// <summary>
        /// Create JSON metadata column node based on the column metadata
        /// </summary>
        /// <param name="service">Service name</param>
        /// <param name="mi">Method info</param>
        /// <param name="pi">Property info</param>
        /// <returns>JSON metadata column node</returns>
        protected JSONObject ColumnToMetadata(string service, MethodInfo mi, PropertyInfo pi)
        {
            // Works like ColumnToSchema but with the key names of the per-result metadata line
            // that Harvest writes.
            Type2ColumnType t2ct = new Type2ColumnType(pi != null ? pi.PropertyType : mi.ReturnType);
            JSONObject column = new JSONObject();
            column.Put("columnname", pi != null ? pi.Name : "ReturnValue");
            column.Put("columntype", t2ct.ColumnTypeInt);
            column.Put("precision", 0);
            column.Put("scale", 0);
            column.Put("isautoincrement", false);
            column.Put("iscasesensitive", true);
            column.Put("isnullable", t2ct.IsNullable);
            // Only ulong, uint and ushort are reported as unsigned.
            column.Put("issigned", t2ct.Type != typeof(ulong) && t2ct.Type != typeof(uint) && t2ct.Type != typeof(ushort));
            column.Put("catalogname", "");
            column.Put("columnclassname", t2ct.Type.Name);
            column.Put("columnlabel", pi != null ? pi.Name : "ReturnValue");
            column.Put("columntypename", t2ct.ColumnTypeName);
            column.Put("schemaname", service);
            return column;
        }


        /// <summary>
        /// Sets the typed value on a JSON object opening the value as regards its object type
        /// </summary>
        /// <param name="o">The JSON object</param>
        /// <param name="key">The key</param>
        /// <param name="val">The value</param>
        protected void SetValue(JSONObject o, string key, object val)
        {
            // Each type test returns at once, so the first match decides how the value is written;
            // a null value is stored as a JSON null.
            if (val == null)
            {
                o.Put(key, (string)null);
                return;
            }
            if (val is string)
            {
                o.Put(key, (string)val);
                return;
            }
            if (val is byte[])
            {
                // Byte arrays are sent as Base64 text.
                o.Put(key, Convert.ToBase64String((byte[])val));
                return;
            }
            if (val is DateTime)
            {
                // Dates are written as text in year-month-day hour:minute:second form, for example
                // "2020-01-31 13:05:00", without time zone or fractions of a second.
                o.Put(key, ((DateTime)val).ToString("yyyy-MM-dd HH:mm:ss"));
                return;
            }
            if (val is DateTime?)
            {
                o.Put(key, ((DateTime?)val).Value.ToString("yyyy-MM-dd HH:mm:ss"));
                return;
            }
            if (val is bool)
            {
                o.Put(key, (bool)val);
                return;
            }
            if (val is bool?)
            {
                o.Put(key, ((bool?)val).Value);
                return;
            }
            // Decimals are written as text to keep their digits rather than passing through a
            // floating-point number.
            if ((val is decimal) || (val is decimal?))
            {
                o.Put(key, val.ToString());
                return;
            }
            // All integer types are written as long by parsing their text form.
            if ((val is long) || (val is short) || (val is int) || (val is ulong) || (val is ushort) || (val is uint) || (val is long?) || (val is short?) || (val is int?) || (val is ulong?) || (val is ushort?) || (val is uint?))
            {
                o.Put(key, long.Parse(val.ToString()));
                return;
            }
            if ((val is float) || (val is double) || (val is float?) || (val is double?))
            {
                o.Put(key, double.Parse(val.ToString()));
                return;
            }

            // Other values whose type is marked serializable are written as their XML
            // serialization, as UTF-8 text.
            if (val.GetType().IsSerializable)
            { 
                using(Stream stream = new System.IO.MemoryStream())
                using (XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8))
                { 
                    XmlSerializer serializer = new XmlSerializer(val.GetType());
                    serializer.Serialize(writer, val);
                    writer.Flush();
                    // The stream must be rewound after writing so the reader starts at the
                    // beginning of the XML.
                    stream.Seek(0, SeekOrigin.Begin);
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    { 
                        o.Put(key, reader.ReadToEnd());
                    }
                }
                return;
            }

            // Any remaining value falls back to its ToString text.
            o.Put(key, val.ToString());        
        }


        /// <summary>
        /// Provide details about an exception 
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <param name="includeStackTrace">Include a stack trace</param>
        /// <param name="includeInnerException">Include inner exceptions</param>
        /// <param name="isInnerException">Whether this is already an inner exception</param>
        /// <returns>String details about the exception</returns>
        protected string ExceptionMesssage(Exception ex, bool includeStackTrace = false, bool includeInnerException = false, bool isInnerException = false)
        {
            // Each piece becomes a line; the pieces are joined with CRLF at the end.
            List<string> result = new List<string>();
            if (isInnerException)
            {
                result.Add("========== INNER EXCEPTION ==========");
            }
            else
            {
                // Only the outermost exception carries a header with the local time in sortable
                // form; inner ones get a plain separator instead.
                result.Add("########## EXCEPTION " + DateTime.Now.ToString("s", System.Globalization.CultureInfo.InvariantCulture) + " ##########");
            }
            result.Add(ex.Message ?? "NULL");
            if (includeStackTrace && !string.IsNullOrWhiteSpace(ex.StackTrace))
            {
                result.Add("\r\n\r\n---------- StackTrace ----------");
                result.Add(ex.StackTrace);
            }
            if (includeInnerException && ex.InnerException != null)
            {
                result.Add("\r\n\r\n");
                // Recursion walks the whole inner exception chain with the same options, so every
                // level appears in order from outer to inner.
                result.Add(ExceptionMesssage(ex.InnerException, includeStackTrace, includeInnerException, isInnerException: true));
            }
            return string.Join("\r\n", result.ToArray());
        }
    }
}
