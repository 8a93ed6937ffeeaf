// Stand-in for Unity's WWW and AssetBundle: real HTTP to 127.0.0.1 (HttpClient); no other host is contacted.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		readonly Task<HttpResponseMessage> task;
		readonly string url;
		byte[] data;
		string err;
		bool finished;
		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			if (!Uri.TryCreate(url, UriKind.Absolute, out Uri u) || !(u.IsLoopback)) { err = "Cannot resolve destination host"; finished = true; return; }
			var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, u);
			if (postData != null) req.Content = new ByteArrayContent(postData);
			if (headers != null)
				foreach (var kv in headers)
					if (!req.Headers.TryAddWithoutValidation(kv.Key, kv.Value) && req.Content != null) req.Content.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
			task = client.SendAsync(req);
		}
		void Poll()
		{
			if (finished || !task.IsCompleted) return;
			finished = true;
			if (task.IsFaulted || task.IsCanceled) { err = task.Exception?.GetBaseException().Message ?? "Request cancelled"; return; }
			HttpResponseMessage r = task.Result;
			data = r.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
			if (!r.IsSuccessStatusCode) err = (int)r.StatusCode + " " + r.ReasonPhrase;
		}
		public bool isDone { get { Poll(); return finished; } }
		/// <summary>
		/// Gives only 0 before the request is done and 1 after it, unlike Unity, which reports
		/// fractional download progress.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public override bool keepWaiting { get { return !isDone; } }
		public string error { get { Poll(); return err; } }
		public byte[] bytes { get { Poll(); return data ?? new byte[0]; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
		public ThreadPriority threadPriority { get; set; }
		public AssetBundle assetBundle { get { return isDone && err == null ? new AssetBundle { name = url.Substring(url.LastIndexOf('/') + 1) } : null; } }
		public void Dispose() { }
		/// <summary>
		/// The version is ignored and nothing is cached: each call makes a new request, unlike
		/// Unity's cache lookup.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
	}

	// A downloaded bundle: headless, it holds no assets.
	public class AssetBundle : Object
	{
		public bool Contains(string name) { return false; }
		public Object LoadAsset(string name) { return null; }
		public Object LoadAsset(string name, Type type) { return null; }
		public Object[] LoadAllAssets() { return new Object[0]; }
		public T[] LoadAssetWithSubAssets<T>(string name) where T : Object { return new T[0]; }
		public AssetBundleRequest LoadAssetAsync(string name, Type type) { return new AssetBundleRequest { done = true }; }
		public void Unload(bool unloadAllLoadedObjects) { }
	}
	public class AssetBundleRequest : AsyncOperation { internal Object a; public Object asset { get { return a; } } }
}
