// Stand-in for the GameSparks client SDK (GameSparks.Api.Responses): replies as views over the
// reply's JSON, with the members the game reads.
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
	public class GSTypedResponse
	{
		protected GSData response = new GSData();

		internal void SetData(GSData data)
		{
			response = data;
		}

		public bool HasErrors { get { return response.ContainsKey("error"); } }
		public GSData Errors { get { return response.GetGSData("error"); } }
		public GSData ScriptData { get { return response.GetGSData("scriptData"); } }

		protected static List<T> Items<T>(GSData data, string key, System.Func<GSData, T> make)
		{
			List<GSData> list = data.GetGSDataList(key);
			if (list == null)
			{
				return null;
			}
			List<T> result = new List<T>();
			foreach (GSData d in list)
			{
				result.Add(make(d ?? new GSData()));
			}
			return result;
		}
	}

	public class AuthenticationResponse : GSTypedResponse
	{
	}

	public class RegistrationResponse : GSTypedResponse
	{
	}

	public class EndSessionResponse : GSTypedResponse
	{
	}

	public class LogEventResponse : GSTypedResponse
	{
	}

	public class AccountDetailsResponse : GSTypedResponse
	{
		public string UserId { get { return response.GetString("userId"); } }
		public string DisplayName { get { return response.GetString("displayName"); } }
		public long? Currency1 { get { return response.GetLong("currency1"); } }
		public GSData VirtualGoods { get { return response.GetGSData("virtualGoods"); } }
		public GSData ExternalIds { get { return response.GetGSData("externalIds"); } }
	}

	public class UploadUrlResponse : GSTypedResponse
	{
		public string Url { get { return response.GetString("url"); } }
	}

	public class UploadedResponse : GSTypedResponse
	{
		public string Url { get { return response.GetString("url"); } }
	}

	public class LeaderboardDataResponse : GSTypedResponse
	{
		public class _LeaderboardData
		{
			readonly GSData entry;

			public _LeaderboardData(GSData data)
			{
				entry = data;
			}

			/// <summary>The whole entry, score fields (e.g. SCORE) included.</summary>
			public IDictionary<string, object> JSONData { get { return entry.BaseData; } }
			public long? Rank { get { return entry.GetLong("rank"); } }
			public string UserName { get { return entry.GetString("userName"); } }
		}

		public List<_LeaderboardData> Data
		{
			get { return Items(response, "data", d => new _LeaderboardData(d)) ?? new List<_LeaderboardData>(); }
		}
	}

	public class ListVirtualGoodsResponse : GSTypedResponse
	{
		public class _VirtualGood
		{
			readonly GSData good;

			public _VirtualGood(GSData data)
			{
				good = data;
			}

			public string ShortCode { get { return good.GetString("shortCode"); } }
			public long? Currency1Cost { get { return good.GetLong("currency1Cost"); } }
			/// <summary>The game uses this field as the goods' order number.</summary>
			public string PsnStoreProductId { get { return good.GetString("psnStoreProductId"); } }
		}

		public List<_VirtualGood> VirtualGoods
		{
			get { return Items(response, "virtualGoods", d => new _VirtualGood(d)); }
		}
	}

	public class BuyVirtualGoodResponse : GSTypedResponse
	{
		public class _Boughtitem
		{
			readonly GSData item;

			public _Boughtitem(GSData data)
			{
				item = data;
			}

			public string ShortCode { get { return item.GetString("shortCode"); } }
		}

		public List<_Boughtitem> BoughtItems
		{
			get { return Items(response, "boughtItems", d => new _Boughtitem(d)); }
		}
	}
}
