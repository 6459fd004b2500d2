using Common.DbPropertyLayer;
using System;
using System.Collections.Concurrent;

namespace SOLRANEX.HostsCommunicatorEngine
{
    /// <summary>The MTN MoMo requests whose outcome is still to be fetched, by their reference id.</summary>
    public static class MoMoPayCallBackManager
    {
        public static ConcurrentDictionary<Guid, PendingRequest> PendingRequests { get; } = new ConcurrentDictionary<Guid, PendingRequest>();
    }
}
