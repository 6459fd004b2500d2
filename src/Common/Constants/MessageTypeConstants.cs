/*
 * Numeric message type codes, each named after its own number; MiGSConstants.MTID takes MT200 as
 * the message type of a card refund.
 */
namespace Common.Constants
{
    /// <summary>The message types of transactions.</summary>
    public static class MessageTypeConstants
    {
        public const int MT100 = 100;
        public const int MT200 = 200;
        public const int MT220 = 220;
        public const int MT400 = 400;
        public const int MT600 = 600;
        public const int MT700 = 700;
        public const int MT1100 = 1100;
        public const int MT300 = 300;
        public const int MT610 = 610;
        public const int MT900 = 900;
    }
}
