// Stand-in for GAMiniJSON (the MiniJSON parser shipped with the GameAnalytics SDK): Json.Deserialize
// turns a JSON text into Dictionary<string, object> / List<object> / string / long / double / bool /
// null; Json.Serialize writes those back. System.Text.Json does the parsing and writing.
using System.Collections.Generic;
using System.Text.Json;

namespace GAMiniJSON
{
	public static class Json
	{
		/// <summary>
		/// The parsed value, or null when the text is null or not valid JSON.
		/// </summary>
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (JsonDocument document = JsonDocument.Parse(json))
				{
					return Convert(document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static string Serialize(object value)
		{
			// Values typed object are written by their runtime type.
			return JsonSerializer.Serialize<object>(value);
		}

		private static object Convert(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> map = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						map[property.Name] = Convert(property.Value);
					}
					return map;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in element.EnumerateArray())
					{
						list.Add(Convert(item));
					}
					return list;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					long whole;
					if (element.TryGetInt64(out whole))
					{
						return whole;
					}
					return element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}
