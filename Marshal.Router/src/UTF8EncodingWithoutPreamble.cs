/*
 * A UTF-8 encoding whose preamble is empty, so writers using Instance emit no byte-order mark
 * before the text.
 */
using System.Text;

namespace Marshal.Router
{
	public class UTF8EncodingWithoutPreamble : UTF8Encoding
	{
		private static byte[] _preamble = new byte[0];
		public static UTF8EncodingWithoutPreamble Instance = new UTF8EncodingWithoutPreamble();
		public override byte[] GetPreamble()
		{
			return UTF8EncodingWithoutPreamble._preamble;
		}
	}
}
