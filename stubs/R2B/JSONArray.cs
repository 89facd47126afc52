// Stand-in for the R2B JSON library (R2B.JSON.JSONArray): only the members that Marshal Router
// calls. An ArrayList, whose items the router enumerates.
using System;
using System.Collections;
using System.Web.Script.Serialization;

namespace R2B.JSON
{
	public class JSONArray : ArrayList
	{
		public JSONArray()
		{
		}

		public JSONArray(string text)
		{
			JSONArray items = JSONObject.Wrap(new JavaScriptSerializer().DeserializeObject(text)) as JSONArray;
			if (items == null)
			{
				throw new FormatException("A JSON array must begin with '['.");
			}
			this.AddRange(items);
		}

		public void Put(object value)
		{
			this.Add(value);
		}

		public override string ToString()
		{
			return new JavaScriptSerializer().Serialize(JSONObject.Plain(this));
		}
	}
}
