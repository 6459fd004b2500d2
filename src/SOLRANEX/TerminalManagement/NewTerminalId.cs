/*
 * Draws the next value from the TerminalIdSeq database sequence and returns it as Maxvalue. Each
 * call advances the sequence, whether or not the id is later used.
 */
using Common.Message.TerminalMessages;
using Framework.Core;
using Framework.Definitions;
using SOLRANEX.DBHelper;
using System;

namespace SOLRANEX.TerminalManagement
{
    /// <summary>The next free terminal id.</summary>
    public class NewTerminalId : CubeOperationBase<NewTerminalIdReq, NewTerminalIdRes>
    {
        protected override void Execute(NewTerminalIdReq requestParameter, NewTerminalIdRes responseParameter)
        {
            responseParameter.Maxvalue = Convert.ToDecimal(DataAccess.Scalar("select nextval('\"TerminalIdSeq\"')"));
            responseParameter.Success = SuccessEnum.Success;
        }
    }
}
