namespace Lantavik
{
    /// <summary>
    /// The app's HttpUtility, reached from every Lantavik namespace; it hands on to the phone's.
    /// </summary>
    public static class HttpUtility
    {
        public static string UrlEncode(string url)
        {
            return System.Net.HttpUtility.UrlEncode(url);
        }
    }
}
