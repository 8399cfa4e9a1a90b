// Stand-in for the Unity engine: WWW (a real HTTP request through HttpClient on a worker task;
// a coroutine waits on it with `yield return www`) and WWWForm (url-encoded or multipart/form-data).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient();

		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool done;
		byte[] body;
		string failure;
		Dictionary<string, string> headersReceived = new Dictionary<string, string>();

		public string url { get; private set; }

		/// <summary>
		/// Stand-in setting: outside hosts this machine cannot reach (the social networks' picture
		/// servers), each pointed at a local URL prefix that takes the path in their place.
		/// </summary>
		public static readonly Dictionary<string, string> Redirects = new Dictionary<string, string>();

		public WWW(string url) : this(url, null, null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			Task.Run(() => Fetch(url, postData, headers));
		}

		async Task Fetch(string address, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				Uri uri = new Uri(address);
				string local;
				if (Redirects.TryGetValue(uri.Host, out local))
				{
					uri = new Uri(local + uri.PathAndQuery);
				}
				if (uri.IsFile)
				{
					body = File.ReadAllBytes(uri.LocalPath);
					return;
				}
				using (HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri))
				{
					if (postData != null)
					{
						request.Content = new ByteArrayContent(postData);
					}
					if (headers != null)
					{
						foreach (KeyValuePair<string, string> header in headers)
						{
							if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
							{
								request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
							}
						}
					}
					using (HttpResponseMessage response = await client.SendAsync(request, cancel.Token))
					{
						body = await response.Content.ReadAsByteArrayAsync(cancel.Token);
						Dictionary<string, string> received = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
						received["STATUS"] = string.Format("HTTP/{0} {1} {2}", response.Version, (int)response.StatusCode, response.ReasonPhrase);
						foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
						{
							received[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
						}
						foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
						{
							received[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
						}
						headersReceived = received;
						if (!response.IsSuccessStatusCode)
						{
							failure = string.Format("{0} {1}", (int)response.StatusCode, response.ReasonPhrase);
						}
					}
				}
			}
			catch (Exception e)
			{
				failure = e is OperationCanceledException ? "Request aborted" : e.GetBaseException().Message;
			}
			finally
			{
				done = true;
			}
		}

		public bool isDone { get { return done; } }
		/// <summary>
		/// Progress is only ever 0 or 1 in this stub, unlike Unity, which reports a fraction while
		/// the download runs.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }
		public override bool keepWaiting { get { return !done; } }

		// Null on success; the failure or the HTTP status otherwise.
		public string error { get { return done ? failure : null; } }

		void CheckDone()
		{
			if (!done)
			{
				throw new InvalidOperationException("WWW is not ready downloading yet");
			}
		}

		public byte[] bytes
		{
			get
			{
				CheckDone();
				return body ?? new byte[0];
			}
		}

		public string text
		{
			get
			{
				CheckDone();
				return body == null ? "" : Encoding.UTF8.GetString(body);
			}
		}

		public Dictionary<string, string> responseHeaders
		{
			get { return done ? headersReceived : new Dictionary<string, string>(); }
		}

		// A new texture of the downloaded image each time.
		public Texture2D texture
		{
			get
			{
				Texture2D result = new Texture2D(2, 2);
				LoadImageIntoTexture(result);
				return result;
			}
		}

		public void LoadImageIntoTexture(Texture2D tex)
		{
			CheckDone();
			if (!tex.LoadImage(body))
			{
				Debug.LogError("WWW: the data from " + url + " is not a PNG or JPG image");
			}
		}

		public void Dispose()
		{
			if (!done)
			{
				cancel.Cancel();
			}
		}
	}

	public class WWWForm
	{
		class Field
		{
			public string name;
			public byte[] data;
			public string fileName;
			public string mimeType;
		}

		readonly List<Field> fields = new List<Field>();
		readonly string boundary = "----StandInFormBoundary" + Guid.NewGuid().ToString("N");
		bool hasFiles;

		public void AddField(string fieldName, string value)
		{
			fields.Add(new Field { name = fieldName, data = Encoding.UTF8.GetBytes(value ?? ""), mimeType = "text/plain; charset=\"utf-8\"" });
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			fields.Add(new Field { name = fieldName, data = contents ?? new byte[0], fileName = fileName ?? "file.dat", mimeType = mimeType ?? "application/octet-stream" });
			hasFiles = true;
		}

		public Dictionary<string, string> headers
		{
			get
			{
				Dictionary<string, string> result = new Dictionary<string, string>();
				result["Content-Type"] = hasFiles ? "multipart/form-data; boundary=" + boundary : "application/x-www-form-urlencoded";
				return result;
			}
		}

		public byte[] data
		{
			get
			{
				MemoryStream stream = new MemoryStream();
				if (!hasFiles)
				{
					for (int i = 0; i < fields.Count; i++)
					{
						Write(stream, (i > 0 ? "&" : "") + Uri.EscapeDataString(fields[i].name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(fields[i].data)));
					}
					return stream.ToArray();
				}
				foreach (Field part in fields)
				{
					Write(stream, "--" + boundary + "\r\n");
					Write(stream, "Content-Type: " + part.mimeType + "\r\n");
					Write(stream, "Content-Disposition: form-data; name=\"" + part.name + "\"" + (part.fileName != null ? "; filename=\"" + part.fileName + "\"" : "") + "\r\n\r\n");
					stream.Write(part.data, 0, part.data.Length);
					Write(stream, "\r\n");
				}
				Write(stream, "--" + boundary + "--\r\n");
				return stream.ToArray();
			}
		}

		static void Write(MemoryStream stream, string text)
		{
			byte[] b = Encoding.UTF8.GetBytes(text);
			stream.Write(b, 0, b.Length);
		}
	}
}
