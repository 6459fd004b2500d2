/*
 * Lists support request and severity types, and pages through merchant requests. It also stores
 * new requests and their messages, each insert returning the generated Id for the caller to link
 * further rows.
 */
using Common.DbPropertyLayer;
using Common.Message.SupportTicketMessages;
using System;
using System.Collections.Generic;

namespace SOLRANEX.DBHelper
{
    public static class MerchantRequestTypesDBHelper
    {
        public static List<MerchantRequestType> GetAllMerchantRequestTypes()
        {
            // Returns every request type, ordered by Id.
            return DataAccess.Query<MerchantRequestType>("select * from \"MerchantRequestType\" order by \"Id\"");
        }
    }

    public static class SupportTiecktSeverityTypesDBHelper
    {
        public static List<SupportTicketSeverityType> GetAllSupportTiecktSeverityTypes()
        {
            // Returns every severity type, ordered by Id.
            return DataAccess.Query<SupportTicketSeverityType>("select * from \"SupportTicketSeverityType\" order by \"Id\"");
        }
    }

    public static class MerchantRequestsDBHelper
    {
        /// <summary>The open (unhandled) requests unless IsAll, newest first.</summary>
        public static List<SearchSupportTicket> SearchMerchantRequest(SearchSupportTicketReq request)
        {
            // A null CreatorId, or a ProblemTypeId that is null or 0, turns that filter off.
            // DisplayStart and DisplayLength are passed straight to offset and limit, so paging is
            // newest first by Id.
            return DataAccess.Query<SearchSupportTicket>("select * from \"MerchantRequest\" where (@CreatorId::int is null or \"CreatorId\" = @CreatorId)"
                + " and (coalesce(@ProblemTypeId::int, 0) = 0 or \"RequestTypeId\" = @ProblemTypeId) and (@IsAll or not \"IsHandled\")"
                + " order by \"Id\" desc offset @DisplayStart limit @DisplayLength", request);
        }

        public static long SaveMerchantRequest(MerchantRequest request)
        {
            // Returns the Id of the new request, which a message row uses as its
            // MerchantRequestId.
            return Convert.ToInt64(DataAccess.Scalar("insert into \"MerchantRequest\" (\"RequestTypeId\", \"RequestDateTime\", \"MerchantRefId\", \"TerminalNodeId\","
                + " \"SeverityTypeId\", \"CreatorId\", \"IsHandled\", \"Comments\", \"Details\") values (@RequestTypeId, @RequestDateTime, @MerchantRefId, @TerminalNodeId,"
                + " @SeverityTypeId, @CreatorId, @IsHandled, @Comments, @Details) returning \"Id\"", request));
        }
    }

    public static class MerchantRequestMessageDBHelper
    {
        public static long SaveMerchantRequestMessage(MerchantRequestMessage message)
        {
            // The message is tied to its request through MerchantRequestId and returns its own new
            // Id.
            return Convert.ToInt64(DataAccess.Scalar("insert into \"MerchantRequestMessage\" (\"MerchantRequestId\", \"UserId\", \"MessageDetails\", \"MessageDate\")"
                + " values (@MerchantRequestId, @UserId, @MessageDetails, @MessageDate) returning \"Id\"", message));
        }
    }
}
