namespace TyrantSuite.Tools
{
    /// <summary>
    /// One row of the IP scanner's list. Type holds the host name, as the Hostname column shows.
    /// </summary>
    public class device
    {
        public string IP { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public string MAC { get; set; } = string.Empty;
        public string Vendor { get; set; } = string.Empty;
    }
}
