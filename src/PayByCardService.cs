/*
 * Binds the generic PayByCardService to the concrete PayByCardReq and PayByCardRes messages, so
 * callers can use the service without supplying type arguments themselves.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Framework.Manager;
using Newtonsoft.Json;
using SOLRANEX.MerchantManagement;
using SOLRANEX.Security;
using SOLRANEX.UserManagement;
using SOLRANEX.Utilities;
using System.Net.Mail;
using System.Security.Cryptography;

namespace SOLRANEX.PayLinkManagement
{
    public class PayByCardService : PayByCardService<PayByCardReq, PayByCardRes>
    {
    }
}
