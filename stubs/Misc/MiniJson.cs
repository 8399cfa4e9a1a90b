// Stand-in for GAMiniJSON (the MiniJSON parser shipped with the GameAnalytics SDK): Json.Deserialize
// turns a JSON text into Dictionary<string, object> / List<object> / string / long / double / bool /
// null (read by the GameSparks stand-in's JSON reader); Json.Serialize writes those back.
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
				return GameSparks.Core.GSJson.Read(json);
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
	}
}
