/*
 * A lexer token holds its kind and its raw text as matched; a Block holds its child tokens in
 * place of text.
 */
using System;
using System.Collections.Generic;

namespace Marshal.Router.SQLParser
{
	public class CLEXToken
	{
		private ELEXToken _type;
		private string _token;
		private List<CLEXToken> _children;
		public ELEXToken Type
		{
			get
			{
				return this._type;
			}
			set
			{
				this._type = value;
			}
		}
		public string Token
		{
			get
			{
				return this._token;
			}
			set
			{
				this._token = value;
			}
		}
		public List<CLEXToken> Children
		{
			get
			{
				return this._children;
			}
			set
			{
				this._children = value;
			}
		}
		/// <summary>
		/// Strips the syntax from the raw token: "my col" loses its double quotes, and N'abc' and
		/// 'abc' both give abc. Doubled quotes inside stay doubled, so 'it''s' gives it''s. Other
		/// kinds return the raw token.
		/// </summary>
		public string Value
		{
			get
			{
				switch (this._type)
				{
				case ELEXToken.Name:
					if (this._token[0] == '"')
					{
						return this._token.Substring(1, this._token.Length - 2);
					}
					return this._token;
				case ELEXToken.StringConstant:
					if (this._token[0] == 'N')
					{
						return this._token.Substring(2, this._token.Length - 3);
					}
					return this._token.Substring(1, this._token.Length - 2);
				case ELEXToken.NumericConstant:
					// Parsed and printed invariantly, so 1.50 becomes 1.5 in any culture.
					return Convert.ToDouble(this._token, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
				}
				return this._token;
			}
		}
		/// <summary>
		/// Shows the text plus the kind for debugging, e.g. price [Name]; a Block shows only its
		/// kind.
		/// </summary>
		public override string ToString()
		{
			return (this._token ?? string.Empty) + " [" + this._type.ToString() + "]";
		}
		public CLEXToken(ELEXToken type)
		{
			this._type = type;
		}
		public CLEXToken(ELEXToken type, string token)
		{
			this._type = type;
			this._token = token;
		}
		/// <summary>
		/// Wraps the token in double quotes in place and leaves a dot alone, so a.b can become
		/// "a"."b". It returns the same token for chaining.
		/// </summary>
		public CLEXToken QuoteName()
		{
			if (this._token != ".")
			{
				this._token = "\"" + this._token + "\"";
			}
			return this;
		}
	}
}
