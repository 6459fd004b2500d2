/*
 * Binds the generic Fetch3DSTransaction operation to Fetch3DTransactionReq and
 * Fetch3DTransactionRes; this subclass adds no members of its own.
 */
#region Includes

using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Framework.Manager;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.CubeManagement;
using SOLRANEX.DBHelper;
using SOLRANEX.Security;
using SOLRANEX.Utilities;
using System.Web;
using Common.Message.CubeMessages;

#endregion
namespace SOLRANEX.PayLinkManagement
{
    public class Fetch3DSTransaction : Fetch3DSTransaction<Fetch3DTransactionReq, Fetch3DTransactionRes>
    {
        // Empty Class
    }
}
