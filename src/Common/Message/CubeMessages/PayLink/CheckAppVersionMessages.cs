/*
 * The app sends its version string and learns whether a newer version exists and whether it must
 * update. CheckAppVersionReq, unlike most PayLink requests, does not derive from
 * PayLinkRequestBase.
 */
namespace Common.Message.CubeMessages.PayLink
{
    public class CheckAppVersionReq
    {
        public string AppVersion { get; set; }
    }

    public class CheckAppVersionRes : PayLinkResponseBase
    {
        public bool NewAppVersion { get; set; }
        public bool ForceUpdate { get; set; }
    }
}
