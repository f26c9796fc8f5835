// Stand-in for the Unity engine: UnityWebRequest over real HTTP (System.Net.Http, proxy from the environment).
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		public string text { get; internal set; } = "";
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
	}

	public class UnityWebRequest : IDisposable
	{
		public string url { get; set; }
		public string error { get; private set; }
		public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();

		public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

		// The response is fetched in the background; the operation completes on a later frame, an error after 5 s at most.
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			var op = new UnityWebRequestAsyncOperation();
			var task = Task.Run(Fetch);
			Engine.polls.Add(() =>
			{
				if (!task.IsCompleted) return false;
				op.isDone = true;
				op.progress = 1;
				return true;
			});
			return op;
		}

		async Task Fetch()
		{
			var proxy = Environment.GetEnvironmentVariable("http_proxy");
			try
			{
				using var handler = new HttpClientHandler();
				if (!string.IsNullOrEmpty(proxy)) handler.Proxy = new WebProxy(proxy);
				using var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(5) };
				using var r = await client.GetAsync(url);
				downloadHandler.text = await r.Content.ReadAsStringAsync();
				if (!r.IsSuccessStatusCode) error = "HTTP/1.1 " + (int)r.StatusCode + " " + r.ReasonPhrase;
			}
			catch (Exception e) { error = e is TaskCanceledException ? "Request timeout" : e.Message; }
		}

		// The fetch holds nothing once it completes.
		public void Dispose() { }

	}
}
