// Stand-in for the R2B JSON library (R2B.JSON.JSONObject): only the members that Marshal Router
// calls. The JSON text itself is read and written by the framework's JavaScriptSerializer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Script.Serialization;

namespace R2B.JSON
{
	public class JSONObject
	{
		private Dictionary<string, object> _map = new Dictionary<string, object>();

		public JSONObject()
		{
		}

		public JSONObject(string text)
		{
			JSONObject json = JSONObject.Wrap(new JavaScriptSerializer().DeserializeObject(text)) as JSONObject;
			if (json == null)
			{
				throw new FormatException("A JSON object must begin with '{'.");
			}
			this._map = json._map;
		}

		public object Get(string key)
		{
			if (!this._map.ContainsKey(key))
			{
				throw new KeyNotFoundException("JSON key '" + key + "' not found.");
			}
			return this._map[key];
		}

		public object Opt(string key)
		{
			object value;
			return this._map.TryGetValue(key, out value) ? value : null;
		}

		public bool IsNull(string key)
		{
			return this.Opt(key) == null;
		}

		public string GetString(string key)
		{
			return Convert.ToString(this.Get(key), CultureInfo.InvariantCulture);
		}

		public string OptString(string key)
		{
			object value = this.Opt(key);
			return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public bool? OptBoolean(string key)
		{
			object value = this.Opt(key);
			return value == null ? (bool?)null : Convert.ToBoolean(value, CultureInfo.InvariantCulture);
		}

		public JSONObject GetJSONObject(string key)
		{
			return (JSONObject)this.Get(key);
		}

		public JSONArray GetJSONArray(string key)
		{
			return (JSONArray)this.Get(key);
		}

		public JSONArray OptJSONArray(string key)
		{
			return this.Opt(key) as JSONArray;
		}

		public void Put(string key, object value)
		{
			this._map[key] = value;
		}

		public override string ToString()
		{
			return new JavaScriptSerializer().Serialize(JSONObject.Plain(this));
		}

		/// <summary>
		/// Turns what the serializer read into JSONObject and JSONArray values.
		/// </summary>
		internal static object Wrap(object value)
		{
			if (value is Dictionary<string, object>)
			{
				JSONObject json = new JSONObject();
				foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)value)
				{
					json._map[pair.Key] = JSONObject.Wrap(pair.Value);
				}
				return json;
			}
			if (value is IList)
			{
				JSONArray array = new JSONArray();
				foreach (object item in (IList)value)
				{
					array.Add(JSONObject.Wrap(item));
				}
				return array;
			}
			return value;
		}

		/// <summary>
		/// Turns JSONObject and JSONArray values back into the dictionaries and lists that the
		/// serializer writes.
		/// </summary>
		internal static object Plain(object value)
		{
			if (value is JSONObject)
			{
				Dictionary<string, object> map = new Dictionary<string, object>();
				foreach (KeyValuePair<string, object> pair in ((JSONObject)value)._map)
				{
					map[pair.Key] = JSONObject.Plain(pair.Value);
				}
				return map;
			}
			if (value is JSONArray)
			{
				List<object> list = new List<object>();
				foreach (object item in (JSONArray)value)
				{
					list.Add(JSONObject.Plain(item));
				}
				return list;
			}
			return value;
		}
	}
}
