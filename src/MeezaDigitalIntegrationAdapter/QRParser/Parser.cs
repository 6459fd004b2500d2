/*
 * Parses an EMV-style merchant QR string into QRData and builds the tag 62 item used to write one.
 * ComposeQrData runs Parse over the whole string and checks the first tag, the last tag and the
 * CRC. It then reads the top-level fields and runs the same Parse again over the values of tags 26
 * and 62 to get their nested items. ComposeAdditionalDataFieldTemplate works in the other
 * direction and relies on ILVItem.ToString to write each item.
 */
using SOLRANEX.MerchantManagement;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MeezaDigitalIntegrationAdapter.QRParser
{
    /// <summary>
    /// Reads and writes EMV merchant QR codes: a run of tag (2 digits), length (2 digits), value items,
    /// with templates (tag 26 wallet account, tag 62 additional data) holding items of their own and a
    /// closing CRC-16 (tag 63) over everything before its value.
    /// </summary>
    public static class Parser
    {
        /// <summary>The fields of a QR; throws FormatException when it is not well formed or its CRC is wrong.</summary>
        public static QRData ComposeQrData(string qr)
        {
            // Parse throws FormatException on any malformed item, so a truncated string fails here
            // before any tag is checked.
            var items = Parse(qr);
            // The CRC is computed over qr minus its last four characters, which covers the tag 63
            // header itself. It must equal the tag 63 value as four uppercase hex digits, so
            // "6304A1B2" passes only if Crc16 of the rest gives 0xA1B2, and "a1b2" fails. An empty
            // string gives no items and is rejected before Substring runs.
            if (items.Count == 0 || items[0].Id != "00" || items[items.Count - 1].Id != "63"
                || items[items.Count - 1].Value != GetBraroNiaCode.Crc16(qr.Substring(0, qr.Length - 4)).ToString("X4"))
            {
                throw new FormatException("Invalid QR");
            }
            // Returns the first item with that tag, so a repeated tag keeps its first value. A
            // missing tag gives null, which leaves that QRData property null.
            Func<string, string> value = id => items.FirstOrDefault(i => i.Id == id)?.Value;
            var data = new QRData
            {
                TransactionAmount = value("54"),
                TransactionCurrency = value("53"),
                MerchantCategoryCode = value("52"),
                TipOrConvenienceIndicator = value("55"),
                ValueOfConvenienceFeeFixed = value("56"),
                ValueOfConvenienceFeePercentage = value("57"),
                CountryCode = value("58"),
                MerchantName = value("59"),
                MerchantCity = value("60")
            };
            if (value("26") != null)
            {
                // The value of tag 26 is itself a run of items. A malformed nested run throws
                // FormatException from Parse.
                var account = Parse(value("26"));
                data.MerchantAccountTahweelInfo = new MerchantAccountInfo
                {
                    NetworkID = account.FirstOrDefault(i => i.Id == "00")?.Value,
                    MerchantID = account.FirstOrDefault(i => i.Id == "01")?.Value
                };
            }
            if (value("62") != null)
            {
                var additional = Parse(value("62"));
                Func<string, string> sub = id => additional.FirstOrDefault(i => i.Id == id)?.Value;
                data.AdditionalDataFieldTemplate = new AdditionalDataFieldTemplate
                {
                    BillNumber = sub("01"),
                    MobileNumber = sub("02"),
                    StoreLabel = sub("03"),
                    LoyaltyNumber = sub("04"),
                    ReferenceLabel = sub("05"),
                    CustomerLabel = sub("06"),
                    TerminalLabel = sub("07"),
                    PurposeOfTransaction = sub("08")
                };
            }
            return data;
        }

        /// <summary>The additional data template (tag 62) holding the fields that are set.</summary>
        public static ILVItem ComposeAdditionalDataFieldTemplate(AdditionalDataFieldTemplate template)
        {
            // These are sub-tags 01 to 08 in a fixed order, which is also the order they are
            // written in.
            var fields = new[]
            {
                new ILVItem { Id = "01", Value = template.BillNumber },
                new ILVItem { Id = "02", Value = template.MobileNumber },
                new ILVItem { Id = "03", Value = template.StoreLabel },
                new ILVItem { Id = "04", Value = template.LoyaltyNumber },
                new ILVItem { Id = "05", Value = template.ReferenceLabel },
                new ILVItem { Id = "06", Value = template.CustomerLabel },
                new ILVItem { Id = "07", Value = template.TerminalLabel },
                new ILVItem { Id = "08", Value = template.PurposeOfTransaction }
            };
            // Null or empty fields are dropped, so no zero-length item is written. For example, if
            // only BillNumber "123" is set, Value is "0103123" and the whole item writes as
            // "62070103123".
            var item = new ILVItem { Id = "62", SubItems = fields.Where(f => !string.IsNullOrEmpty(f.Value)).ToList() };
            item.Value = string.Concat(item.SubItems);
            return item;
        }

        /// <summary>
        /// Walks the string item by item: a two-character id, a two-digit length, then that many
        /// characters of value. For example, "000201" gives id "00" and value "01", and position
        /// moves to 6. It throws when fewer than four characters remain, the length is not a
        /// number, or the value would run past the end.
        /// </summary>
        private static List<ILVItem> Parse(string data)
        {
            var items = new List<ILVItem>();
            int position = 0, length;
            while (position < data.Length)
            {
                if (position + 4 > data.Length || !int.TryParse(data.Substring(position + 2, 2), out length) || position + 4 + length > data.Length)
                {
                    throw new FormatException("Invalid QR item at " + position);
                }
                items.Add(new ILVItem { Id = data.Substring(position, 2), Value = data.Substring(position + 4, length) });
                position += 4 + length;
            }
            return items;
        }
    }

    /// <summary>One tag-length-value item; a template's value is its sub-items written out.</summary>
    public class ILVItem
    {
        public string Id { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Only ComposeAdditionalDataFieldTemplate fills this. Parse leaves it null and keeps
        /// nested items inside Value.
        /// </summary>
        public List<ILVItem> SubItems { get; set; }

        public override string ToString()
        {
            // For example, Id "59" with Value "Shop" gives "5904Shop".
            return Id + Value.Length.ToString("00") + Value;
        }
    }

    /// <summary>
    /// Holds the raw strings of the top-level tags read by ComposeQrData. A property is null when
    /// its tag is absent.
    /// </summary>
    public class QRData
    {
        public string MerchantName { get; set; }
        public string TransactionAmount { get; set; }
        public string TransactionCurrency { get; set; }
        public string MerchantCity { get; set; }
        public string CountryCode { get; set; }
        public string MerchantCategoryCode { get; set; }
        public string TipOrConvenienceIndicator { get; set; }
        public string ValueOfConvenienceFeeFixed { get; set; }
        public string ValueOfConvenienceFeePercentage { get; set; }
        public MerchantAccountInfo MerchantAccountTahweelInfo { get; set; }
        public AdditionalDataFieldTemplate AdditionalDataFieldTemplate { get; set; }
    }

    /// <summary>The Meeza Digital (Tahweel) account of the QR (tag 26).</summary>
    public class MerchantAccountInfo
    {
        public string NetworkID { get; set; }
        public string MerchantID { get; set; }
    }

    public class AdditionalDataFieldTemplate
    {
        public string BillNumber { get; set; }
        public string MobileNumber { get; set; }
        public string StoreLabel { get; set; }
        public string LoyaltyNumber { get; set; }
        public string ReferenceLabel { get; set; }
        public string CustomerLabel { get; set; }
        public string TerminalLabel { get; set; }
        public string PurposeOfTransaction { get; set; }
    }
}
