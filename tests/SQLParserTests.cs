/*
 * Tests the expression parser and the name/value reader. CParser parses a filter into a token tree
 * held in Top. RefactorTop writes that tree back as text, and Replace, Occurances and Traverse
 * rename, count and visit its names. SQLNameValue pairs each compared name with a literal or with
 * a bound value, in placeholder order. Val converts such a value to a parameter's type, taken by
 * reflection from the empty Method. InGerman repeats some checks under a decimal-comma culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Marshal.Router.SQLParser;
using R2B.JSON;
using Xunit;

namespace Marshal.Router.Tests
{
	public class SQLParserTests
	{
		[Fact]
		public void ParsesRenamesCountsAndWritesBackAFilter()
		{
			// The expected text shows how the tree is written back: names are double-quoted,
			// keywords are lower-case, and there are no spaces around operators. Only the
			// non-ASCII literal gets the N prefix, and the function name stays unquoted.
			CParser parser = new CParser("Orders.Customer = 'Ann' AND (total > 10.5 OR paid = 1) AND -x * (y - z) = f(a, 'é', 3)");
			Assert.Equal("\"Orders\".\"Customer\"='Ann' and (\"total\">10.5 or \"paid\"=1) and -\"x\"*(\"y\"-\"z\")=f(\"a\",N'é',3)", parser.RefactorTop());

			// Name matching is expected to ignore case, and a null name matches any name. The
			// third call finds O only because the first rename ran before it.
			Assert.Equal(1, parser.Replace(parser.Top, EParseReplace.ObjectName, "orders", null, "O"));
			Assert.Equal(1, parser.Replace(parser.Top, EParseReplace.AttributeName, null, "TOTAL", "amount"));
			Assert.Equal(1, parser.Replace(parser.Top, EParseReplace.AttributeName, "O", "customer", "Client"));
			Assert.Equal(1, parser.Occurances(parser.Top, "o", null));
			Assert.Equal(0, parser.Occurances(parser.Top, null, "total"));
			Assert.Equal("\"O\".\"Client\"='Ann' and (\"amount\">10.5 or \"paid\"=1) and -\"x\"*(\"y\"-\"z\")=f(\"a\",N'é',3)", parser.RefactorTop());

			List<string> names = new List<string>();
			// With the flag set, only names are visited. The qualified name arrives as its '.'
			// node rather than as its two parts, and the function name f is absent.
			parser.Traverse(parser.Top, token => names.Add(token.Token), true);
			Assert.Equal(new[] { ".", "amount", "paid", "x", "y", "z", "a" }, names);

			InGerman(() => Assert.Equal("\"total\">10.5", new CParser("total > 10.5").RefactorTop()));
		}

		private static void InGerman(Action action)
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				action();
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void KeepsTheBracketsThatPrecedenceNeeds()
		{
			// Brackets stay only where dropping them would change the value: subtraction is not
			// associative, and + binds looser than *.
			Assert.Equal("\"a\"-\"b\"-\"c\"", new CParser("(a - b) - c").RefactorTop());
			Assert.Equal("\"a\"-(\"b\"-\"c\")", new CParser("a - (b - c)").RefactorTop());
			Assert.Equal("\"a\"*(\"b\"+\"c\")", new CParser("a * (b + c)").RefactorTop());
			Assert.Equal("\"a\"+\"b\"*\"c\"", new CParser("a + (b * c)").RefactorTop());
			// IS NULL and IS NOT NULL are written with a trailing space, hence the two spaces
			// before "and".
			Assert.Equal("\"a\" is not null  and \"b\" is null ", new CParser("a IS NOT NULL AND b is null").RefactorTop());
			Assert.Null(new CParser("").Top);
		}

		[Fact]
		public void BadInputThrowsTheLexersOrTheParsersMessage()
		{
			Assert.Equal("Lexical: unable to interpret '#'!", Assert.Throws<Exception>(() => new CParser("a = #")).Message);
			Assert.Equal("Parser: Operator '=' requires 2 operands!", Assert.Throws<Exception>(() => new CParser("a =")).Message);
			Assert.Equal("Parser: Enumerator ',' requires 2 operands!", Assert.Throws<Exception>(() => new CParser("f(a,)")).Message);
		}

		/// <summary>
		/// Never called: its parameters give Val one target of each kind. These include a name that
		/// no statement compares, a Socket that is not serializable, and a serializable class.
		/// </summary>
		private static void Method(string customer, int id, DateTime missing, System.Net.Sockets.Socket socket, Money amount, decimal total)
		{
		}

		[Serializable]
		public class Money
		{
			public decimal Value { get; set; }
		}

		private static ParameterInfo Parameter(string name)
		{
			return Array.Find(typeof(SQLParserTests).GetMethod("Method", BindingFlags.NonPublic | BindingFlags.Static).GetParameters(), p => p.Name == name);
		}

		[Fact]
		public void PairsNamesWithTheirValuesAndBindsPlaceholdersInOrder()
		{
			SQLNameValue values = new SQLNameValue(new JSONObject("{\"statement\":\"SELECT Id, Customer FROM Orders.ByCustomer WHERE customer = ? AND 7 = id AND status = 'open' AND x = ?\",\"parameters\":[{\"value\":\"Ann\"},{\"value\":2}]}"));
			Assert.Equal(new[] { "Id", "Customer" }, values.Columns);
			Assert.Equal("Ann", values.NameValuePairs["customer"]);
			Assert.Equal("7", values.NameValuePairs["id"]);
			Assert.Equal("open", values.NameValuePairs["status"]);
			Assert.Equal("2", values.NameValuePairs["x"]);
			Assert.Equal("Ann", values.Val(Parameter("customer")));
			Assert.Equal(7, values.Val(Parameter("id")));
			Assert.Null(values.Val(Parameter("missing")));

			// The bindings run total=1, f(?)=2 (though no name pairs with it), a=3, a=4 and b=5.
			// Since a stays 3, the first pairing of a repeated name is the one kept.
			values = new SQLNameValue(new JSONObject("{\"statement\":\"SELECT Id,\\nTotal\\nFROM Orders\\nWHERE total > ? AND f(?) = 1\\nAND a = ? AND a = ? AND b = ?\",\"parameters\":[{\"value\":1},{\"value\":2},{\"value\":3},{\"value\":4},{\"value\":5}]}"));
			Assert.Equal(new[] { "Id", "Total" }, values.Columns);
			Assert.Equal("3", values.NameValuePairs["a"]);
			Assert.Equal("5", values.NameValuePairs["b"]);

			InGerman(() =>
			{
				// Under de-DE, the literal 1.5 must still convert to 1.5m, and the bound 0.5m must
				// become the string 0.5.
				values = new SQLNameValue("total = 1.5 AND customer = ?", new List<object> { 0.5m });
				Assert.Equal(1.5m, values.Val(Parameter("total")));
				Assert.Equal("0.5", values.Val(Parameter("customer")));
			});
		}

		[Fact]
		public void ANullBoundValueLeavesTheNextPlaceholderItsOwnValue()
		{
			// A null value still uses up its placeholder, so b gets x rather than the null.
			SQLNameValue values = new SQLNameValue("a = ? AND b = ?", new List<object> { null, "x" });
			Assert.Null(values.NameValuePairs["a"]);
			Assert.Equal("x", values.NameValuePairs["b"]);
		}

		[Fact]
		public void ValReadsXmlForSerializableTypesAndRefusesOthers()
		{
			SQLNameValue values = new SQLNameValue("amount = '<Money><Value>2.5</Value></Money>' AND socket = 'x'", new List<object>());
			Assert.Equal(2.5m, ((Money)values.Val(Parameter("amount"))).Value);
			Assert.Throws<NotSupportedException>(() => values.Val(Parameter("socket")));
		}
	}
}
