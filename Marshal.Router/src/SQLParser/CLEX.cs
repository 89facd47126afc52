/*
 * Turns SQL expression text into a token tree and back. Parse repeatedly skips whitespace and
 * takes one token from the shared CLEXInput. An opening parenthesis starts a Block whose children
 * come from a nested Parse on the same input, and the closing parenthesis ends that nested call.
 * Refactor prints the tree back as text.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Marshal.Router.SQLParser
{
	public class CLEX
	{
		private CLEXInput _input;
		/// <summary>
		/// Matches unsigned numbers such as 12, .5 or 1e-3; a leading minus lexes as the -
		/// operator.
		/// </summary>
		private static string _rxNumeric = "((\\.[0-9]+)|([0-9]+(\\.[0-9]+)?))((e|E)-?[0-9]+)?";
		private static string _rxString = "N?'(''|[^'])*'";
		/// <summary>
		/// Matches quoted identifiers, names with any number of leading @, a lone ? and a lone dot,
		/// so a.b lexes as three Name tokens.
		/// </summary>
		private static string _rxName = "(\"[^\"]+\")|(@*[_a-zA-Z][_a-zA-Z0-9]*)|\\?|\\.";
		/// <summary>
		/// Keyword operators need trailing whitespace, so order is not split into OR and der.
		/// Alternatives are tried in the listed order, which keeps &gt;= from lexing as &gt; and
		/// then =.
		/// </summary>
		private static string _rxOperator = string.Concat(new string[]
		{
			"(i|I)(s|S)\\s+(n|N)(o|O)(t|T)\\s+(n|N)(u|U)(l|L)(l|L)",
			"|",
			"(i|I)(s|S)\\s+(n|N)(u|U)(l|L)(l|L)",
			"|",
			"(n|N)(o|O)(t|T)\\s+(l|L)(i|I)(k|K)(e|E)\\s",
			"|",
			"(o|O)(r|R)\\s",
			"|",
			"(a|A)(n|N)(d|D)\\s",
			"|",
			"(l|L)(i|I)(k|K)(e|E)\\s",
			"|",
			"(n|N)(o|O)(t|T)\\s",
			"|",
			">=",
			"|",
			"<=",
			"|",
			"<>",
			"|",
			"!=",
			"|",
			"!>",
			"|",
			"!<",
			"|",
			"\\*",
			"|",
			"/",
			"|",
			"%",
			"|",
			"\\+",
			"|",
			"\\-",
			"|",
			"=",
			"|",
			">",
			"|",
			"<",
			"|",
			",",
			"|",
			"&&",
			"|",
			"\\|\\|"
		});
		/// <summary>
		/// Matches the same keywords right before a parenthesis, as in and(; the lookahead leaves
		/// the ( to become a Block.
		/// </summary>
		private static string _rxOperatorBeforeBlock = string.Concat(new string[]
		{
			"((n|N)(o|O)(t|T)\\s+(l|L)(i|I)(k|K)(e|E)",
			"|",
			"(o|O)(r|R)",
			"|",
			"(a|A)(n|N)(d|D)",
			"|",
			"(l|L)(i|I)(k|K)(e|E)",
			"|",
			"(n|N)(o|O)(t|T))",
			"(?=\\()"
		});
		/// <summary>
		/// Matches ASC or DESC only before whitespace, a comma or the end, so ascending stays a
		/// name.
		/// </summary>
		private static string _rxSortOrder = "((a|A)(s|S)(c|C)|(d|D)(e|E)(s|S)(c|C))(?=(\\s|,|$))";
		private static string _rxAggregateOp = "((a|A)(l|L)(l|L)|(d|D)(i|I)(s|S)(t|T)(i|I)(n|N)(c|C)(t|T))\\s+|\\*\\s*(?=\\))";
		/// <summary>
		/// Joins raw Token text, not Value: operands and symbols with no separator, keyword
		/// operators padded with spaces, and blocks in parentheses. For example, the tokens a, =,
		/// 1, and, b give a=1 and b.
		/// </summary>
		public string Refactor(List<CLEXToken> list)
		{
			string text = string.Empty;
			for (int i = 0; i < list.Count; i++)
			{
				switch (list[i].Type)
				{
				case ELEXToken.Name:
				case ELEXToken.Constant:
				case ELEXToken.StringConstant:
				case ELEXToken.NumericConstant:
					text += list[i].Token;
					break;
				case ELEXToken.Block:
					text = text + "(" + this.Refactor(list[i].Children) + ")";
					break;
				case ELEXToken.Operator:
					if (Regex.IsMatch(list[i].Token, "[a-zA-Z]+"))
					{
						text = text + " " + list[i].Token + " ";
					}
					else
					{
						text += list[i].Token;
					}
					break;
				}
			}
			return text;
		}
		/// <summary>
		/// Ends at the end of input or at the null returned for ), so a nested call yields just one
		/// block's contents.
		/// </summary>
		public List<CLEXToken> Parse()
		{
			List<CLEXToken> list = new List<CLEXToken>();
			this._input.IgnoreWS();
			while (this._input.RemainingLength > 0)
			{
				CLEXToken nextToken = this.GetNextToken(list.Count);
				if (nextToken == null)
				{
					break;
				}
				list.Add(nextToken);
				this._input.IgnoreWS();
			}
			return list;
		}
		protected CLEXToken GetNextToken(int pos)
		{
			// Only first in a list, at the top level or inside a block: ALL or DISTINCT followed
			// by whitespace becomes an operator, and a * just before ) becomes the constant *, as
			// in count(*).
			if (pos == 0 && this.StartMatch(CLEX._rxAggregateOp))
			{
				return this.MakeAggregateOperator(CLEX._rxAggregateOp);
			}
			if (this._input.Remaining[0] == '(')
			{
				return this.MakeBlock();
			}
			if (this._input.Remaining[0] == ')')
			{
				this._input.Cursor++;
				return null;
			}
			if (this.StartMatch(CLEX._rxNumeric))
			{
				return this.MakeNumeric();
			}
			if (this.StartMatch(CLEX._rxString))
			{
				return this.MakeString();
			}
			if (this.StartMatch(CLEX._rxOperator))
			{
				return this.MakeOperator(CLEX._rxOperator);
			}
			if (this.StartMatch(CLEX._rxOperatorBeforeBlock))
			{
				return this.MakeOperator(CLEX._rxOperatorBeforeBlock);
			}
			if (this.StartMatch(CLEX._rxSortOrder))
			{
				return this.MakeOperator(CLEX._rxSortOrder);
			}
			if (this.StartMatch(CLEX._rxName))
			{
				return this.MakeName();
			}
			throw new Exception("Lexical: unable to interpret '" + this._input.Remaining + "'!");
		}
		protected bool StartMatch(string pattern)
		{
			// Regex.Match may find a match further along, so only a non-empty match starting at
			// the cursor counts.
			Match match = Regex.Match(this._input.Remaining, pattern);
			return match.Success && match.Index == 0 && match.Length > 0;
		}
		protected CLEXToken MakeNumeric()
		{
			Match match = Regex.Match(this._input.Remaining, CLEX._rxNumeric);
			this._input.Cursor += match.Length;
			return new CLEXToken(ELEXToken.NumericConstant, match.Value);
		}
		protected CLEXToken MakeString()
		{
			Match match = Regex.Match(this._input.Remaining, CLEX._rxString);
			this._input.Cursor += match.Length;
			return new CLEXToken(ELEXToken.StringConstant, match.Value);
		}
		protected CLEXToken MakeName()
		{
			Match match = Regex.Match(this._input.Remaining, CLEX._rxName);
			this._input.Cursor += match.Length;
			// null in any letter case becomes a Constant, not a Name.
			if (match.Value.TrimEnd().ToLower().CompareTo("null") == 0)
			{
				return new CLEXToken(ELEXToken.Constant, "null");
			}
			return new CLEXToken(ELEXToken.Name, match.Value.TrimEnd());
		}
		protected CLEXToken MakeOperator(string operatorPattern)
		{
			Match match = Regex.Match(this._input.Remaining, operatorPattern);
			this._input.Cursor += match.Length;
			// Whitespace runs collapse to one space, so NOT   LIKE becomes NOT LIKE.
			return new CLEXToken(ELEXToken.Operator, Regex.Replace(match.Value.TrimEnd(), "\\s+", " "));
		}
		protected CLEXToken MakeAggregateOperator(string pattern)
		{
			Match match = Regex.Match(this._input.Remaining, pattern);
			this._input.Cursor += match.Length;
			if (match.Value.Trim().CompareTo("*") == 0)
			{
				return new CLEXToken(ELEXToken.Constant, "*");
			}
			return new CLEXToken(ELEXToken.Operator, match.Value.TrimEnd());
		}
		protected CLEXToken MakeBlock()
		{
			this._input.Cursor++;
			return new CLEXToken(ELEXToken.Block)
			{
				Children = this.Parse()
			};
		}
		public CLEX()
		{
		}
		public CLEX(CLEXInput input)
		{
			this._input = input;
		}
	}
}
