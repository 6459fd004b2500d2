/*
 * Builds an EMV-style static QR payload for a merchant and returns it with the merchant name and
 * the wallet and mVisa merchant ids it used. The merchant, an optional terminal, a wallet account
 * and an mVisa account are loaded first. Their ids, with the merchant's cached country and state,
 * then feed a chain of tag-length-value fields built by Field. The payload ends with tag 63 of
 * length 04, and Crc16 over everything, including that "6304", is appended as four upper-case hex
 * digits.
 */
using Common.Constants;
using Common.Message.MerchantMessages;
using Framework.Core;
using Framework.Definitions;
using Framework.Manager;
using SOLRANEX.DBHelper;
using SOLRANEX.Security;
using System.Linq;
using System.Text;

namespace SOLRANEX.MerchantManagement
{
    /// <summary>
    /// The merchant's static ISO (EMV) QR: the tag-length-value fields of its Meeza Digital wallet and
    /// mVisa account, category, currency, country, name and city, closed by a CRC-16 (tag 63).
    /// </summary>
    public class GetBraroNiaCode : CubeOperationBase<GetBraroNiaCodeReq, GetBraroNiaCodeRes>
    {
        protected override void Execute(GetBraroNiaCodeReq requestParameter, GetBraroNiaCodeRes responseParameter)
        {
            var merchant = MerchantDBHelper.GetMerchant(requestParameter.MerchantRefId);
            // An unknown merchant adds an error and stops before anything is built.
            if (merchant == null)
            {
                responseParameter.Errors.Add(MwServerConstants.MerchantNotExistsError);
                return;
            }
            // A given TerminalNodeId picks that terminal, otherwise the merchant's digital QR
            // terminal is used. Either may be null, which only drops tag 62 later.
            var terminal = requestParameter.TerminalNodeId.HasValue
                ? TerminalDBHelper.GetTerminal(requestParameter.TerminalNodeId.Value)
                : TerminalDBHelper.GetMerchantDigitalQRTerminal(merchant.MerchantRefId);
            // The wallet account comes from the request first, then the terminal, then the
            // merchant. With none of them, the wallet and the Tahweel id stay null.
            long? walletAccountId = requestParameter.WalletAccountId ?? terminal?.WalletAccountId ?? merchant.WalletAccountId;
            var wallet = walletAccountId.HasValue ? WalletAccountDBHelper.GetWalletAccountById(walletAccountId.Value) : null;
            var mVisa = merchant.mVisaAccountId.HasValue ? mVisaAccountDBHelper.GetmVisaAccount(merchant.mVisaAccountId.Value) : null;

            responseParameter.MerchantName = merchant.MerchantName;
            // MerchantIdTahweel is preferred. When it is blank, the wallet's mobile number stands
            // in as the merchant id.
            responseParameter.TahweelMerchantId = wallet == null ? null : (string.IsNullOrWhiteSpace(wallet.MerchantIdTahweel) ? wallet.MobileNumber : wallet.MerchantIdTahweel);
            responseParameter.mVisaMerchantId = mVisa == null ? null : RC4DataEncryption.DecryptData(mVisa.AccountId);

            var country = CacheManager.Instance.CountryList.FirstOrDefault(c => c.Id == merchant.CountryId);
            var state = CacheManager.Instance.StateList.FirstOrDefault(s => s.Id == merchant.StateId);
            // Fields 00 and 01 always lead: Field("00", "01") gives "000201" and Field("01", "11")
            // gives "010211".
            var qr = new StringBuilder(Field("00", "01") + Field("01", "11"));
            if (!string.IsNullOrWhiteSpace(responseParameter.mVisaMerchantId))
            {
                qr.Append(Field("02", responseParameter.mVisaMerchantId));
            }
            if (!string.IsNullOrWhiteSpace(responseParameter.TahweelMerchantId))
            {
                // A missing network id becomes an empty string, so the nested field still appears,
                // as "0000".
                string networkId = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.TahweelNetworkID, merchant.BankId) ?? string.Empty;
                // Tag 26 nests two fields. With network id "ABC" and merchant id "0100", the inner
                // text is "0003ABC" + "01040100", 15 characters, so the outer field starts "2615".
                qr.Append(Field("26", Field("00", networkId) + Field("01", responseParameter.TahweelMerchantId)));
            }
            // A missing category code becomes 0 and is padded to four digits, "0000".
            qr.Append(Field("52", merchant.CategoryCodeId.GetValueOrDefault().ToString("0000")));
            // The currency is the bank's default currency parameter, or "818" when the merchant
            // has no bank or the bank has no such parameter.
            qr.Append(Field("53", merchant.BankId.HasValue ? SysConfigurationManager.GetDefaultCurrency(merchant.BankId.Value)?.ParamValue ?? "818" : "818"));
            qr.Append(Field("58", country?.Iso ?? "EG"));
            // Names over 25 characters are cut to their first 25.
            qr.Append(Field("59", merchant.MerchantName.Length > 25 ? merchant.MerchantName.Substring(0, 25) : merchant.MerchantName));
            // The city is the state's name, else the country's name, else "Cairo".
            qr.Append(Field("60", state?.Name ?? country?.Name ?? "Cairo"));
            if (terminal != null)
            {
                qr.Append(Field("62", Field("07", terminal.TerminalId.ToString("0"))));
            }
            qr.Append("6304");
            // The checksum is computed after "6304" is appended, so it covers its own tag and
            // length.
            responseParameter.ISOQR = qr.ToString() + Crc16(qr.ToString()).ToString("X4");
            responseParameter.Success = SuccessEnum.Success;
        }

        private static string Field(string tag, string value)
        {
            // The length is the value's character count written with at least two digits, so
            // Field("59", "Shop") gives "5904Shop".
            return tag + value.Length.ToString("00") + value;
        }

        /// <summary>CRC-16/CCITT-FALSE (polynomial 0x1021, initial value 0xFFFF), as EMV QR codes use.</summary>
        internal static int Crc16(string data)
        {
            // Starts from 0xFFFF. Each byte of the UTF-8 text is XORed into the high byte and then
            // shifted out bit by bit.
            int crc = 0xFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(data))
            {
                crc ^= b << 8;
                for (int i = 0; i < 8; i++)
                {
                    // When the top bit is set, the shifted value is XORed with 0x1021. Masking
                    // with 0xFFFF keeps the register at 16 bits throughout.
                    crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
                }
            }
            return crc;
        }
    }
}
