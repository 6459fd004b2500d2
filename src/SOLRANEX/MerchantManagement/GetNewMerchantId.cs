/*
 * Takes the next value of the database sequence MerchantIdSeq with nextval and returns it as the
 * merchant id. Each call consumes a value whether or not a merchant is later saved with it.
 */
using Common.Message.MerchantMessages;
using Framework.Core;
using Framework.Definitions;
using SOLRANEX.DBHelper;
using System;

namespace SOLRANEX.MerchantManagement
{
    /// <summary>The next free merchant id.</summary>
    public class GetNewMerchantId : CubeOperationBase<GetNewMerchantIdReq, GetNewMerchantIdRes>
    {
        protected override void Execute(GetNewMerchantIdReq requestParameter, GetNewMerchantIdRes responseParameter)
        {
            responseParameter.MerchantId = Convert.ToDecimal(DataAccess.Scalar("select nextval('\"MerchantIdSeq\"')"));
            responseParameter.Success = SuccessEnum.Success;
        }
    }
}
