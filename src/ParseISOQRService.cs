/*
 * Fixes the generic ISO QR parse service to ISOQRParseReq and ISOQRParseRes.
 */
using Common.Message.CubeMessages.PayLink;

namespace SOLRANEX.PayLinkManagement
{
    public class ParseISOQRService : ParseISOQRService<ISOQRParseReq, ISOQRParseRes>
    {

    }
}
