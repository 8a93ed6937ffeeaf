namespace Games.Web
{
	// The HTTP methods WebBrowser sends.
	public enum HttpRequestMethod { Get }
}
