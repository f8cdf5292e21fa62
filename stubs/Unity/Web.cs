// Stand-in for Unity's WWW and WWWForm: real HTTP through HttpClient, run in the background;
// a coroutine that yields the WWW resumes once it is done.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		static readonly HttpClient client = new HttpClient();
		readonly Task task;
		byte[] body = new byte[0];
		string failure;

		public WWW(string url) : this(url, null, null) { }

		// With post data it is a POST, without it a GET; the headers go with either.
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
			if (postData != null)
				request.Content = new ByteArrayContent(postData);
			if (headers != null)
				foreach (KeyValuePair<string, string> header in headers)
				{
					if (request.Content != null && header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
						request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					else
						request.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
			task = Task.Run(() => Send(request));
		}

		async Task Send(HttpRequestMessage request)
		{
			try
			{
				using (HttpResponseMessage response = await client.SendAsync(request))
				{
					body = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode)
						failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (HttpRequestException e) when (e.HttpRequestError == HttpRequestError.NameResolutionError)
			{
				failure = "Could not resolve host";
			}
			catch (HttpRequestException e) when (e.HttpRequestError == HttpRequestError.ConnectionError)
			{
				failure = "Cannot connect to destination host";
			}
			catch (Exception e)
			{
				failure = e.Message;
			}
		}

		public bool isDone { get { return task.IsCompleted; } }
		public string error { get { return isDone ? failure : null; } }
		/// <summary>
		/// The body is always decoded as UTF-8 here; Unity's WWW takes the encoding from the
		/// charset in the response's Content-Type and uses UTF-8 only when there is none.
		/// </summary>
		public string text { get { return isDone ? Encoding.UTF8.GetString(body) : ""; } }
		public byte[] bytes { get { return isDone ? body : new byte[0]; } }

		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }

		public byte[] data
		{
			get
			{
				List<string> pairs = new List<string>();
				foreach (KeyValuePair<string, string> pair in fields)
					pairs.Add(WWW.EscapeURL(pair.Key) + "=" + WWW.EscapeURL(pair.Value));
				return Encoding.UTF8.GetBytes(string.Join("&", pairs));
			}
		}

		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
		}
	}
}
