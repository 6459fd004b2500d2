using System.Collections.Generic;

namespace Common.Constants
{
    /// <summary>The middleware's own message types.</summary>
    public enum MessageTypes
    {
        ExecuteTransaction_Req = 1
    }

    /// <summary>The message types a host takes, as Host.MessageType numbers them.</summary>
    public enum MessageType
    {
        Default = 0,
        TransactionRequest = 1
    }

    /// <summary>The host message type that carries each of the middleware's message types.</summary>
    public static class CubeMessageToHostMessagePair
    {
        public static readonly Dictionary<int, int> MessagePair = new Dictionary<int, int>
        {
            { (int)MessageTypes.ExecuteTransaction_Req, (int)MessageType.TransactionRequest }
        };
    }
}
