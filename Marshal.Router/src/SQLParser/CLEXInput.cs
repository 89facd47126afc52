/*
 * Holds the text being lexed and a cursor into it. Remaining is the unread tail, which CLEX
 * matches its patterns against and then advances past by setting Cursor.
 */
namespace Marshal.Router.SQLParser
{
	public class CLEXInput
	{
		private string _input = string.Empty;
		private int _cursor;
		public string Input
		{
			get
			{
				return this._input;
			}
		}
		public int Cursor
		{
			get
			{
				return this._cursor;
			}
			set
			{
				this._cursor = value;
			}
		}
		public string Remaining
		{
			get
			{
				return this._input.Substring(this._cursor);
			}
		}
		public int RemainingLength
		{
			get
			{
				return this.Remaining.Length;
			}
		}
		public CLEXInput(string input)
		{
			// A null input is treated as empty, so Parse then returns no tokens.
			this._input = (input ?? string.Empty);
		}
		public void IgnoreWS()
		{
			while (this.RemainingLength > 0 && this.IsWS(this.Remaining[0]))
			{
				this.GetChar();
			}
		}
		protected char GetChar()
		{
			if (this.RemainingLength == 0)
			{
				// At the end of input, returns the NUL character without moving the cursor.
				return '\0';
			}
			char result = this.Remaining[0];
			this._cursor++;
			return result;
		}
		protected bool IsWS(char c)
		{
			return c == ' ' || c == '\r' || c == '\n' || c == '\t';
		}
	}
}
