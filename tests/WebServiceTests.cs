/*
 * Runs the router against the Orders sample service over loopback. The class-wide
 * WebServiceFixture starts the service in its .asmx and WCF forms, plus a TcpServer with
 * SOAPRouter. Each test sends one JSON request whose connectionstring is a service URL, and reads
 * every reply line as a JSONObject. Schema requests list web methods as tables and their result
 * members as columns. Statements answer one line per row, or the error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Marshal.Router.SOAP;
using OrdersService;
using R2B.JSON;
using Xunit;

namespace Marshal.Router.Tests
{
	/// <summary>
	/// The router behind a TcpServer, and the Orders stand-in served as SOAP and as WCF, on free
	/// loopback ports.
	/// </summary>
	public class WebServiceFixture : IDisposable
	{
		public readonly int Port = Net.FreePort();
		public readonly string Asmx = "http://127.0.0.1:" + Net.FreePort() + "/Orders.asmx";
		public readonly string Svc = "http://127.0.0.1:" + Net.FreePort() + "/Orders.svc";
		private readonly OrdersHost _host;
		private readonly TcpServer _server;

		public WebServiceFixture()
		{
			// The service starts before the router, and Dispose closes them in the reverse order.
			this._host = new OrdersHost(this.Asmx, this.Svc);
			this._server = new TcpServer("127.0.0.1", this.Port, typeof(SOAPRouter));
		}

		public List<JSONObject> Ask(string connection, string request)
		{
			return Net.Ask(this.Port, "{\"connectionstring\":\"" + connection + "\"," + request + "}").ConvertAll(line => new JSONObject(line));
		}

		public void Dispose()
		{
			this._server.Close();
			this._host.Dispose();
		}
	}

	public class WebServiceTests : IClassFixture<WebServiceFixture>
	{
		private readonly WebServiceFixture _web;

		public WebServiceTests(WebServiceFixture web)
		{
			this._web = web;
		}

		private static string Columns(JSONObject table)
		{
			return string.Join(",", table.GetJSONArray("columns").Cast<JSONObject>().Select(c => c.GetString("column_name") + ":" + c.GetString("type_name")));
		}

		[Fact]
		public void SchemaOfASoapServiceListsTheMethodAndItsColumns()
		{
			// Table names match regardless of case, so byid finds ById. The schema is the service
			// name, the columns are the Order properties in declared order, and misc is null
			// unless asked for.
			JSONObject answer = this._web.Ask(this._web.Asmx, "\"schema\":{\"table_type\":\"TABLE\",\"table_name\":\"byid\"}").Single();
			JSONObject table = (JSONObject)answer.GetJSONArray("tables").Cast<object>().Single();
			Assert.Equal("Orders", table.GetString("table_schem"));
			Assert.Equal("ById", table.GetString("table_name"));
			Assert.Equal("Id:INTEGER,Customer:LONGNVARCHAR,Total:DECIMAL,Placed:TIMESTAMP,Paid:BOOLEAN", Columns(table));
			Assert.True(answer.IsNull("misc"));
		}

		[Fact]
		public void SchemaFiltersOmitsAndAddsTheMiscBlockAsAsked()
		{
			// A method that returns a plain value gives one column, ReturnValue. emit_misc adds
			// misc, whose product name is the service URL.
			JSONObject answer = this._web.Ask(this._web.Asmx, "\"schema\":{\"table_type\":\"TABLE\",\"table_name\":\"TotalByCustomer\",\"emit_misc\":true}").Single();
			Assert.Equal("ReturnValue:DECIMAL", Columns((JSONObject)answer.GetJSONArray("tables")[0]));
			Assert.Equal(this._web.Asmx, answer.GetJSONObject("misc").GetString("database_product_name"));

			// column_name also ignores case. omit_columns false keeps the columns, and true leaves
			// them null.
			answer = this._web.Ask(this._web.Asmx, "\"schema\":{\"table_type\":\"TABLE\",\"table_name\":\"ById\",\"column_name\":\"paid\",\"omit_columns\":false}").Single();
			Assert.Equal("Paid:BOOLEAN", Columns((JSONObject)answer.GetJSONArray("tables")[0]));

			answer = this._web.Ask(this._web.Asmx, "\"schema\":{\"table_type\":\"TABLE\",\"table_name\":\"ById\",\"omit_columns\":true}").Single();
			Assert.True(((JSONObject)answer.GetJSONArray("tables")[0]).IsNull("columns"));
			Assert.True(answer.IsNull("misc"));

			// No table matches another schema or the VIEW type, and omit_tables leaves the list
			// itself null.
			answer = this._web.Ask(this._web.Asmx, "\"schema\":{\"table_type\":\"TABLE\",\"table_schem\":\"Customers\"}").Single();
			Assert.Empty(answer.GetJSONArray("tables"));
			answer = this._web.Ask(this._web.Asmx, "\"schema\":{\"table_type\":\"VIEW\",\"omit_tables\":false}").Single();
			Assert.Empty(answer.GetJSONArray("tables"));
			answer = this._web.Ask(this._web.Asmx, "\"schema\":{\"table_type\":\"TABLE\",\"omit_tables\":true}").Single();
			Assert.True(answer.IsNull("tables"));
		}

		[Fact]
		public void SchemaOfAWcfServiceListsTheContractsOperations()
		{
			JSONObject answer = this._web.Ask(this._web.Svc, "\"schema\":{\"table_type\":\"TABLE\",\"table_name\":\"ByCustomer\"}").Single();
			JSONObject table = (JSONObject)answer.GetJSONArray("tables")[0];
			Assert.Equal("Orders", table.GetString("table_schem"));
			Assert.Contains("Customer:LONGNVARCHAR", Columns(table));
			Assert.Contains("Placed:TIMESTAMP", Columns(table));
		}

		[Fact]
		public void StatementsAgainstASoapServiceAnswerARowALine()
		{
			List<JSONObject> lines = this._web.Ask(this._web.Asmx, "\"statements\":["
				+ "{\"statement\":\"SELECT Id, Total, Placed, Paid FROM Orders.ByCustomer WHERE customer = ?\",\"parameters\":[{\"value\":\"Ann\"}],\"result\":{\"mode\":\"name\"},\"metadata\":true},"
				+ "{\"statement\":\"SELECT Customer, Total FROM Orders.ById WHERE id = 2\",\"result\":{\"mode\":\"ordinal\"}},"
				+ "{\"statement\":\"SELECT Total FROM TotalByCustomer WHERE customer = 'Ann'\",\"result\":{}},"
				+ "{\"statement\":\"SELECT *\\nFROM Orders.ById\\nWHERE id = 1\",\"result\":{}},"
				+ "{\"statement\":\"select id, CUSTOMER from Orders.ByCustomer where customer = 'Bob'\",\"result\":{}}]");
			// metadata true adds a first line holding the statement index and its columns, keyed
			// columnname and columntypename rather than by the schema keys.
			Assert.Equal(0, lines[0].Get("index"));
			Assert.Equal("Id:INTEGER,Total:DECIMAL,Placed:TIMESTAMP,Paid:BOOLEAN", string.Join(",", lines[0].GetJSONArray("columns").Cast<JSONObject>().Select(c => c.GetString("columnname") + ":" + c.GetString("columntypename"))));
			// Each row line is indexed [statement, row]. Ints and booleans stay JSON values, while
			// decimals keep their scale as strings and dates read as yyyy-MM-dd HH:mm:ss. Ordinal
			// mode keys columns by 1-based position and adds mode. The total is 12.50 + 7.25 =
			// 19.75, under the asked name Total. Column names keep the statement's spelling.
			Assert.Equal(new[]
			{
				"{\"index\":[0,0],\"result\":{\"Id\":1,\"Total\":\"12.50\",\"Placed\":\"2026-01-05 09:30:00\",\"Paid\":true}}",
				"{\"index\":[0,1],\"result\":{\"Id\":3,\"Total\":\"7.25\",\"Placed\":\"2026-03-15 18:45:00\",\"Paid\":false}}",
				"{\"index\":[1,0],\"result\":{\"1\":\"Bob\",\"2\":\"3\"},\"mode\":\"ordinal\"}",
				"{\"index\":[2,0],\"result\":{\"Total\":\"19.75\"}}",
				"{\"index\":[3,0],\"result\":{\"Id\":1,\"Customer\":\"Ann\",\"Total\":\"12.50\",\"Placed\":\"2026-01-05 09:30:00\",\"Paid\":true}}",
				"{\"index\":[4,0],\"result\":{\"id\":2,\"CUSTOMER\":\"Bob\"}}",
			}, lines.Skip(1).Select(line => line.ToString()));
		}

		[Fact]
		public void StatementsAgainstAWcfServiceAnswerARowALine()
		{
			List<JSONObject> lines = this._web.Ask(this._web.Svc, "\"statements\":[{\"statement\":\"SELECT Id, Customer FROM Orders.ByCustomer WHERE customer = 'Ann'\",\"result\":{}}]");
			Assert.Equal(new[] { "{\"index\":[0,0],\"result\":{\"Id\":1,\"Customer\":\"Ann\"}}", "{\"index\":[0,1],\"result\":{\"Id\":3,\"Customer\":\"Ann\"}}" }, lines.Select(line => line.ToString()));
		}

		[Fact]
		public void AFailingStatementAnswersTheErrorAndTheRequest()
		{
			// An unknown method answers one line: the error text, here a null-reference message,
			// plus the request echoed back. Both sides are written by JSONObject, so their text
			// can be compared.
			string request = "\"statements\":[{\"statement\":\"SELECT Id FROM Orders.Missing\",\"result\":{}}]";
			JSONObject answer = this._web.Ask(this._web.Asmx, request).Single();
			Assert.Contains("Object reference not set", answer.GetString("err"));
			Assert.Equal(new JSONObject("{\"connectionstring\":\"" + this._web.Asmx + "\"," + request + "}").ToString(), answer.GetJSONObject("request").ToString());
		}

		[Fact]
		public void AFailingStatementIsWrittenToTheEventLog()
		{
			// Setting MONO_EVENTLOG_TYPE to local: plus a folder makes Mono's EventLog write entry
			// files under folder/Application. EntryType 1 is Error, and the message is the failure
			// to convert 'x' for the int parameter.
			string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + directory);
			try
			{
				this._web.Ask(this._web.Asmx, "\"statements\":[{\"statement\":\"SELECT Id FROM Orders.ById WHERE id = 'x'\",\"result\":{}}]");
				string[] entries = Directory.GetFiles(Path.Combine(directory, "Application"), "*.log").Select(File.ReadAllText).ToArray();
				Assert.Contains(entries, entry => entry.Contains("Source: Marshal SOAP Router") && entry.Contains("EntryType: 1") && entry.Contains("x is not a valid value for Int32"));
			}
			finally
			{
				Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
				Directory.Delete(directory, true);
			}
		}

		[Fact]
		public void ConnectionStringsGiveTheProviderAndTheCredentials()
		{
			// The URL comes first, then key=value parts. Type is read regardless of case, and a
			// part without = is expected not to throw.
			ConnectionString cs = new ConnectionString("http://h/Orders;Type=wcf;uid=ann;pwd=secret;domain=CORP;schema=Orders;bad");
			Assert.Equal(ConnectionString.DynamicType.WCF, cs.Provider);
			Assert.Equal("ann|secret|CORP|Orders", cs.UID + "|" + cs.PWD + "|" + cs.Domain + "|" + cs.Schema);
			Assert.True(cs.HasCredentials());

			cs = new ConnectionString("http://h/Orders.svc;uid=ann", "SALES\\bob", "pw");
			Assert.Equal(ConnectionString.DynamicType.WCF, cs.Provider);
			Assert.Equal("bob|pw|SALES", cs.UID + "|" + cs.PWD + "|" + cs.Domain);

			// The extension match ignores case. A user without a password does not count as
			// credentials, and an unknown Type throws ArgumentException.
			cs = new ConnectionString("http://h/Orders.ASMX", "carl", null);
			Assert.Equal(ConnectionString.DynamicType.SOAP, cs.Provider);
			Assert.Equal("carl", cs.UID);
			Assert.False(cs.HasCredentials());
			Assert.Throws<ArgumentException>(() => new ConnectionString("http://h/Orders;type=REST"));
		}
	}
}
