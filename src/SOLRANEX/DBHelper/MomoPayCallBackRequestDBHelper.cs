using Common.DbPropertyLayer;
using System;

namespace SOLRANEX.DBHelper
{
    public static class MomoPayCallBackRequestDBHelper
    {
        public static MomoPayCallBackRequest GetMomoPayCallBackRequest(Guid idGuid)
        {
            return DataAccess.QueryFirst<MomoPayCallBackRequest>("select * from \"MomoPayCallBackRequest\" where \"IdGuid\" = @idGuid", new { idGuid });
        }

        public static void SaveMomoPayCallBackRequest(MomoPayCallBackRequest request)
        {
            DataAccess.Execute("insert into \"MomoPayCallBackRequest\" (\"IdGuid\", \"CallBackType\", \"CallBackStatus\", \"MobileNumber\", \"HostRefId\", \"RequestStr\","
                + " \"ResponseStr\") values (@IdGuid, @CallBackType, @CallBackStatus, @MobileNumber, @HostRefId, @RequestStr, @ResponseStr) on conflict (\"IdGuid\")"
                + " do update set \"CallBackStatus\" = excluded.\"CallBackStatus\", \"ResponseStr\" = excluded.\"ResponseStr\"", request);
        }
    }
}
