/*
 * Binds the generic CheckCardOptionService to CheckCardOptionReq and CheckCardOptionRes.
 */
using Common.Message.MoMoPayManagement;

namespace SOLRANEX.PayLinkManagement
{
    public class CheckCardOptionService : CheckCardOptionService<CheckCardOptionReq, CheckCardOptionRes> { }
}
