// Stand-in for the GameSparks client SDK (GameSparks.Core): GS (connection, kept session, pumping of
// replies and messages on the game's thread), GSData and GSRequestData over plain JSON values.
// It talks to the game server stand-in (stubs/GameServer) over a loopback WebSocket at GS.ServerAddress.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace GameSparks.Core
{
	/// <summary>
	/// A JSON object: values are string, long, double, bool, null, Dictionary&lt;string, object&gt; and
	/// List&lt;object&gt;.
	/// </summary>
	public class GSData
	{
		protected Dictionary<string, object> data;

		public GSData()
		{
			data = new Dictionary<string, object>();
		}

		/// <summary>
		/// Internal in this stub, so game code cannot wrap its own dictionary, while the SDK's
		/// GSData has a public constructor taking an IDictionary&lt;string, object&gt;.
		/// </summary>
		internal GSData(IDictionary<string, object> values)
		{
			data = values as Dictionary<string, object> ?? new Dictionary<string, object>(values);
		}

		public IDictionary<string, object> BaseData { get { return data; } }

		public string JSON { get { return GSJson.Write(data); } }

		public override string ToString() { return JSON; }

		public bool ContainsKey(string key) { return data.ContainsKey(key); }

		object Value(string key)
		{
			object v;
			return data.TryGetValue(key, out v) ? v : null;
		}

		public string GetString(string key)
		{
			object v = Value(key);
			if (v == null || v is string)
			{
				return (string)v;
			}
			return Convert.ToString(v, CultureInfo.InvariantCulture);
		}

		public long? GetLong(string key)
		{
			double? d = GSJson.ToDouble(Value(key));
			return d.HasValue ? (long?)(long)d.Value : null;
		}

		public int? GetInt(string key)
		{
			double? d = GSJson.ToDouble(Value(key));
			return d.HasValue ? (int?)(int)d.Value : null;
		}

		public GSData GetGSData(string key)
		{
			IDictionary<string, object> d = Value(key) as IDictionary<string, object>;
			return d == null ? null : new GSData(d);
		}

		List<T> GetList<T>(string key, Func<object, T> convert)
		{
			IList l = Value(key) as IList;
			if (l == null)
			{
				return null;
			}
			List<T> result = new List<T>();
			foreach (object o in l)
			{
				result.Add(convert(o));
			}
			return result;
		}

		public List<int> GetIntList(string key) { return GetList(key, o => (int)(GSJson.ToDouble(o) ?? 0)); }

		/// <summary>
		/// Internal in this stub, while the SDK's GSData offers GetGSDataList publicly; here list
		/// elements that are not objects come back as null entries.
		/// </summary>
		internal List<GSData> GetGSDataList(string key)
		{
			return GetList(key, o => o is IDictionary<string, object> ? new GSData((IDictionary<string, object>)o) : null);
		}
	}

	/// <summary>
	/// GSData that a request fills.
	/// </summary>
	public class GSRequestData : GSData
	{
		/// <summary>
		/// This stub can add only long numbers and int lists, while the SDK's GSRequestData also
		/// has AddString, AddObject and more number overloads.
		/// </summary>
		public GSRequestData AddNumber(string key, long value) { data[key] = value; return this; }

		public GSRequestData AddNumberList(string key, IEnumerable<int> values)
		{
			List<object> list = new List<object>();
			if (values != null)
			{
				foreach (int v in values)
				{
					list.Add((long)v);
				}
			}
			data[key] = list;
			return this;
		}
	}

	/// <summary>
	/// JSON reading and writing for the plain value model GSData uses.
	/// </summary>
	internal static class GSJson
	{
		public static object Read(string json)
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				return FromElement(doc.RootElement);
			}
		}

		static object FromElement(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> d = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject())
					{
						d[p.Name] = FromElement(p.Value);
					}
					return d;
				case JsonValueKind.Array:
					List<object> l = new List<object>();
					foreach (JsonElement x in e.EnumerateArray())
					{
						l.Add(FromElement(x));
					}
					return l;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					long n;
					if (e.TryGetInt64(out n))
					{
						return n;
					}
					return e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		public static string Write(object value)
		{
			MemoryStream stream = new MemoryStream();
			using (Utf8JsonWriter w = new Utf8JsonWriter(stream))
			{
				WriteValue(w, value);
			}
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		static void WriteValue(Utf8JsonWriter w, object v)
		{
			if (v == null)
			{
				w.WriteNullValue();
			}
			else if (v is string)
			{
				w.WriteStringValue((string)v);
			}
			else if (v is bool)
			{
				w.WriteBooleanValue((bool)v);
			}
			else if (v is GSData)
			{
				WriteValue(w, ((GSData)v).BaseData);
			}
			else if (v is IDictionary<string, object>)
			{
				w.WriteStartObject();
				foreach (KeyValuePair<string, object> p in (IDictionary<string, object>)v)
				{
					w.WritePropertyName(p.Key);
					WriteValue(w, p.Value);
				}
				w.WriteEndObject();
			}
			else if (v is IEnumerable)
			{
				w.WriteStartArray();
				foreach (object o in (IEnumerable)v)
				{
					WriteValue(w, o);
				}
				w.WriteEndArray();
			}
			else if (v is double || v is float || v is decimal)
			{
				w.WriteNumberValue(Convert.ToDouble(v, CultureInfo.InvariantCulture));
			}
			else if (v is IConvertible && ToDouble(v).HasValue)
			{
				w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture));
			}
			else
			{
				w.WriteStringValue(v.ToString());
			}
		}

		public static double? ToDouble(object v)
		{
			if (v == null || v is bool || v is string || !(v is IConvertible))
			{
				return null;
			}
			try
			{
				return Convert.ToDouble(v, CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
