// Stand-in for the GameSparks client SDK (GameSparks.Api.Requests): the requests the game sends,
// with the setters it calls. Send queues the request; the reply comes on a later frame through GS.
using System;
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
	public abstract class GSTypedRequest<TRequest, TResponse>
		where TRequest : GSTypedRequest<TRequest, TResponse>
		where TResponse : GSTypedResponse, new()
	{
		protected readonly GSRequestData request = new GSRequestData();

		protected GSTypedRequest(string type)
		{
			request.BaseData["@class"] = "." + type;
		}

		protected TRequest Set(string key, object value)
		{
			request.BaseData[key] = value is GSData ? ((GSData)value).BaseData : value;
			return (TRequest)this;
		}

		/// <summary>The callback hears the reply on a later frame, errors included.</summary>
		public void Send(Action<TResponse> callback)
		{
			// The only Send here takes a single callback, which also gets errors and the
			// synthesized timeout reply; the SDK also has a Send overload with separate success
			// and error callbacks.
			GS.Send(request, (data) =>
			{
				TResponse response = new TResponse();
				response.SetData(data);
				callback(response);
			});
		}
	}

	public class AccountDetailsRequest : GSTypedRequest<AccountDetailsRequest, AccountDetailsResponse>
	{
		public AccountDetailsRequest() : base("AccountDetailsRequest") { }
	}

	public class AuthenticationRequest : GSTypedRequest<AuthenticationRequest, AuthenticationResponse>
	{
		public AuthenticationRequest() : base("AuthenticationRequest") { }
		public AuthenticationRequest SetUserName(string value) { return Set("userName", value); }
		public AuthenticationRequest SetPassword(string value) { return Set("password", value); }
	}

	public class RegistrationRequest : GSTypedRequest<RegistrationRequest, RegistrationResponse>
	{
		public RegistrationRequest() : base("RegistrationRequest") { }
		public RegistrationRequest SetDisplayName(string value) { return Set("displayName", value); }
		public RegistrationRequest SetUserName(string value) { return Set("userName", value); }
		public RegistrationRequest SetPassword(string value) { return Set("password", value); }
	}

	public class FacebookConnectRequest : GSTypedRequest<FacebookConnectRequest, AuthenticationResponse>
	{
		public FacebookConnectRequest() : base("FacebookConnectRequest") { }
		public FacebookConnectRequest SetAccessToken(string value) { return Set("accessToken", value); }
	}

	public class TwitterConnectRequest : GSTypedRequest<TwitterConnectRequest, AuthenticationResponse>
	{
		public TwitterConnectRequest() : base("TwitterConnectRequest") { }
		public TwitterConnectRequest SetAccessToken(string value) { return Set("accessToken", value); }
		public TwitterConnectRequest SetAccessSecret(string value) { return Set("accessSecret", value); }
	}

	public class EndSessionRequest : GSTypedRequest<EndSessionRequest, EndSessionResponse>
	{
		public EndSessionRequest() : base("EndSessionRequest") { }
	}

	public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
	{
		public LogEventRequest() : base("LogEventRequest") { }
		public LogEventRequest SetEventKey(string key) { return Set("eventKey", key); }
		public LogEventRequest SetEventAttribute(string name, string value) { return Set(name, value); }
		public LogEventRequest SetEventAttribute(string name, long value) { return Set(name, value); }
		public LogEventRequest SetEventAttribute(string name, GSData value) { return Set(name, value); }
	}

	public class LeaderboardDataRequest : GSTypedRequest<LeaderboardDataRequest, LeaderboardDataResponse>
	{
		public LeaderboardDataRequest() : base("LeaderboardDataRequest") { }
		public LeaderboardDataRequest SetLeaderboardShortCode(string value) { return Set("leaderboardShortCode", value); }
		public LeaderboardDataRequest SetEntryCount(long value) { return Set("entryCount", value); }
	}

	public class ListVirtualGoodsRequest : GSTypedRequest<ListVirtualGoodsRequest, ListVirtualGoodsResponse>
	{
		public ListVirtualGoodsRequest() : base("ListVirtualGoodsRequest") { }
	}

	public class BuyVirtualGoodsRequest : GSTypedRequest<BuyVirtualGoodsRequest, BuyVirtualGoodResponse>
	{
		public BuyVirtualGoodsRequest() : base("BuyVirtualGoodsRequest") { }
		public BuyVirtualGoodsRequest SetShortCode(string value) { return Set("shortCode", value); }
		public BuyVirtualGoodsRequest SetCurrencyType(long value) { return Set("currencyType", value); }
		public BuyVirtualGoodsRequest SetQuantity(long value) { return Set("quantity", value); }
	}

	public class GooglePlayBuyGoodsRequest : GSTypedRequest<GooglePlayBuyGoodsRequest, BuyVirtualGoodResponse>
	{
		public GooglePlayBuyGoodsRequest() : base("GooglePlayBuyGoodsRequest") { }
		public GooglePlayBuyGoodsRequest SetSignature(string value) { return Set("signature", value); }
		public GooglePlayBuyGoodsRequest SetSignedData(string value) { return Set("signedData", value); }
	}

	public class GetUploadUrlRequest : GSTypedRequest<GetUploadUrlRequest, UploadUrlResponse>
	{
		public GetUploadUrlRequest() : base("GetUploadUrlRequest") { }
	}

	public class GetUploadedRequest : GSTypedRequest<GetUploadedRequest, UploadedResponse>
	{
		public GetUploadedRequest() : base("GetUploadedRequest") { }
		public GetUploadedRequest SetUploadId(string value) { return Set("uploadId", value); }
	}
}
