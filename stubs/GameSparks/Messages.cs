// Stand-in for the GameSparks client SDK (GameSparks.Api.Messages): messages the game server pushes,
// handed to their static listeners on the game's thread.
using System;
using GameSparks.Core;

namespace GameSparks.Api.Messages
{
	public class GSMessage
	{
		protected GSData message;

		public GSData BaseData { get { return message; } }

		internal static void Dispatch(GSData data)
		{
			string type = data.GetString("@class");
			if (type == ".ScriptMessage")
			{
				ScriptMessage m = new ScriptMessage();
				m.message = data;
				if (ScriptMessage.Listener != null)
				{
					ScriptMessage.Listener(m);
				}
			}
			else if (type == ".UploadCompleteMessage")
			{
				UploadCompleteMessage m = new UploadCompleteMessage();
				m.message = data;
				if (UploadCompleteMessage.Listener != null)
				{
					UploadCompleteMessage.Listener(m);
				}
			}
		}
	}

	public class ScriptMessage : GSMessage
	{
		public static Action<ScriptMessage> Listener;

		public string ExtCode { get { return message.GetString("extCode"); } }
		public GSData Data { get { return message.GetGSData("data"); } }
	}

	public class UploadCompleteMessage : GSMessage
	{
		/// <summary>
		/// Has no upload properties, unlike the SDK's message; read the pushed fields from
		/// BaseData.
		/// </summary>
		public static Action<UploadCompleteMessage> Listener;
	}
}
