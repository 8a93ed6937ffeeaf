namespace Games.Web
{
	// An HTTP request for WebBrowser.
	public class RequestInfor
	{
		public string url;
		public HttpRequestMethod method = HttpRequestMethod.Get;
	}
}
