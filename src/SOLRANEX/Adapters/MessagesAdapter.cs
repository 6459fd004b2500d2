/*
 * Base adapter and factory for host messages. CreateAdapter picks a subclass by message format.
 * The caller then fills the context properties and calls ConvertToExternalRequest to build the
 * host message, or ConvertFromExternalResponse to read the reply. The base versions of both
 * methods throw, so each subclass overrides only the direction it handles.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Message.CubeMessages;
using Common.Message.IntegrationMessages;
using Common.Message.Framework.core;
using SOLRANEX.HostsCommunicatorEngine;
using System;

namespace SOLRANEX.Adapters
{
    /// <summary>Turns an internal request into the message a host expects, for one merchant, terminal and host.</summary>
    public class MessagesAdapter
    {
        public long CommunicationLogId { get; set; }
        public HostsCommunicator Host { get; set; }
        public Merchant TransactionMerchant { get; set; }
        public Terminal TransactionTerminal { get; set; }
        public FetchMerchantChannelRes MerchantChannel { get; set; }
        public string StoreId { get; set; }
        public bool IsWebRequest { get; set; }
        public int TransactionTypeId { get; set; }
        /// <summary>
        /// Context that depends on the format. The Apple Pay and Touch Points adapters cast it to
        /// SharedReq, so its type must match the adapter chosen.
        /// </summary>
        public object AdditionalData { get; set; }
        public SamsungConstants.TrasnactionType SamsungTxnTypeId { get; set; }
        /// <summary>
        /// Read by GenericMessagesAdapter as the Samsung serviceId.
        /// </summary>
        public string SamsungServiceId { get; set; }

        /// <summary>The adapter for a host's message format.</summary>
        public static MessagesAdapter CreateAdapter(MessageType messageType, MessageFormat messageFormat)
        {
            // The enum is passed on as its integer value.
            return CreateAdapter((int)messageType, messageFormat);
        }

        public static MessagesAdapter CreateAdapter(int messageType, MessageFormat messageFormat)
        {
            // The choice depends only on messageFormat; messageType plays no part in which adapter
            // is returned.
            switch (messageFormat)
            {
                case MessageFormat.Benefit:
                    return new BenefitMessagesAdapter();
                case MessageFormat.MoMoPay:
                    return new MoMoPayMessagesAdapter();
                case MessageFormat.ApplePay:
                    return new ApplePayMessagesAdapter();
                case MessageFormat.Generic:
                    return new GenericMessagesAdapter();
                case MessageFormat.RENMETECTouchPoints:
                    return new TouchPointsMessagesAdapter();
                case MessageFormat.NPG:
                    return new NPGMessagesAdapter();
                // Any format not listed gets the base adapter, whose two conversions both throw
                // NotSupportedException.
                default:
                    return new MessagesAdapter();
            }
        }

        /// <summary>The message the host expects for a transaction.</summary>
        public virtual ExternalRequestBase ConvertToExternalRequest(ExecuteTransactionReq request, MessageFormat messageFormat)
        {
            // The exception message is the concrete class name, which shows which adapter was
            // asked for a direction it does not handle.
            throw new NotSupportedException(GetType().Name);
        }

        /// <summary>Reads a host's reply into the middleware's response.</summary>
        public virtual void ConvertFromExternalResponse(ExternalResponseBase externalResponse, ExecuteTransactionRes response)
        {
            throw new NotSupportedException(GetType().Name);
        }
    }
}
