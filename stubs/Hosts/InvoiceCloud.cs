// Stand-in for the invoice cloud (billing service of payment-link orders), under /invc: keeps the
// orders created through it (POID, Yalla code, status, payments, mobile-pay OTPs) in memory and answers
// each call from them. OTPs go to the payer through the SMS gateway stand-in. GET /invc/orders lists
// the orders. Bills: the billers, their services and customers' invoices are set up through
// POST /invc/setup/service and /invc/setup/invoice, a merchant's account (balance, credit limit)
// through POST /invc/setup/merchant; paying an invoice draws on that account and marks the invoice
// paid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Hosts
{
    public class InvoiceCloud : IHost
    {
        // The key the middleware signs its calls with (InvoiceCloudCommunicatorConstants.INVSecretKey).
        private const string SecretKey = "INVC_SECRET_KEY_PLACEHOLDER";
        private static readonly string[] StatusNames = { "Pending", "Paid", "PartiallyPaid", "Cancelled", "Expired" };

        private class Payment
        {
            public long OrderId { get; set; }
            public string BillerRefNumber { get; set; }
            public decimal Amount { get; set; }
            public int Currency { get; set; }
            public string PaymentRefNumber { get; set; }
            public string BraroNiaTxnSource { get; set; }
            public string MerchantEmail { get; set; }
            public DateTime PaymentDateTime { get; set; }
        }

        private class Otp
        {
            public long Id { get; set; }
            public string MobileNumber { get; set; }
            public string Code { get; set; }
            public DateTime Sent { get; set; }
            public bool Used { get; set; }
        }

        private class Order
        {
            public long Id { get; set; }
            public string POID { get; set; }
            public string YallaCode { get; set; }
            public int Status { get; set; }
            public string OrderStatus => StatusNames[Status];
            public string MerchantId { get; set; }
            public string MerchantName { get; set; }
            public string TerminalId { get; set; }
            public string TerminalPublicKey { get; set; }
            public decimal Amount { get; set; }
            public int Currency { get; set; }
            public string BillerRefNumber { get; set; }
            public string CallBackURL { get; set; }
            public string ExpiryDateTime { get; set; }
            public int NotificationMethod { get; set; }
            public string NotificationValue { get; set; }
            public string PayerName { get; set; }
            public string PayerAddress { get; set; }
            public string PreferredDate { get; set; }
            public int PaymentMethod { get; set; }
            public int MaxNumberOfPayment { get; set; }
            public string Description { get; set; }
            public bool PayOnDelivery { get; set; }
            public DateTime InsertionDateTime { get; set; }
            public DateTime? DateTimeFirstlyOpened { get; set; }
            public List<Payment> Payments { get; } = new List<Payment>();
            public List<Otp> Otps { get; } = new List<Otp>();
        }

        private readonly List<Order> orders = new List<Order>();
        private readonly object sync = new object();
        private readonly Random random = new Random();
        private long nextId = 1000;

        private class BillMerchant
        {
            public decimal Balance { get; set; }
            public decimal CreditLimit { get; set; }
            public decimal CreditDue { get; set; }
            public bool AllowMultiService { get; set; }
            public string DefaultCountry { get; set; }
            public string Mobile { get; set; }
            public string Email { get; set; }
            public List<string> CashOtps { get; } = new List<string>();
        }

        private class BillService
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string Category { get; set; }
            public string Biller { get; set; }
            public string Country { get; set; }
            public bool IsCashOut { get; set; }
            public decimal Commission { get; set; }
            public List<string> Fields { get; set; }
        }

        private class Invoice
        {
            public string InvoiceNo { get; set; }
            public int ServiceId { get; set; }
            public string Account { get; set; }
            public string AccountName { get; set; }
            public string Title { get; set; }
            public decimal InvoiceAmount { get; set; }
            public decimal InvoiceFees { get; set; }
            public decimal Paid { get; set; }
            public bool AllowPartialPayment { get; set; }
            public DateTime IssueDate { get; set; }
            public DateTime? DueDate { get; set; }
            public string Merchant { get; set; }
            public string AccountEmail { get; set; }
            public string AccountMobile { get; set; }
            public decimal Left => InvoiceAmount + InvoiceFees - Paid;
        }

        private readonly Dictionary<string, BillMerchant> billMerchants = new Dictionary<string, BillMerchant>();
        private readonly List<BillService> services = new List<BillService>();
        private readonly List<Invoice> invoices = new List<Invoice>();
        private int catalogueVersion;

        public string Name => "invc";

        public Reply Handle(HostRequest request)
        {
            if (request.Method == "GET" && request.Path == "/orders")
            {
                lock (sync)
                {
                    return Reply.Ok(orders);
                }
            }
            if (request.Method != "POST")
            {
                return null;
            }
            var body = request.Body;
            lock (sync)
            {
                switch (request.Path)
                {
                    case "/InitiateOrder": return InitiateOrder(body);
                    case "/OrderDetailsInqExternal": return Details(orders.FirstOrDefault(o => o.POID == (string)body["POID"]));
                    case "/OrderDetailsInquriy": return Details(orders.FirstOrDefault(o => o.YallaCode == (string)body["YallaCode"]));
                    case "/GetOrderStatus": return GetOrderStatus(body);
                    case "/CancelInvoiceOrder": return Cancel(body);
                    case "/ConfirmPaymentOrder": return Confirm(body);
                    case "/GetLastOrder": return GetLastOrder(body);
                    case "/SearchOrdersEx": return SearchOrders(body);
                    case "/SearchOrderPaymentsEx": return SearchPayments(body);
                    case "/PayOnDeliveryVerifyTempCode": return PayOnDelivery(body);
                    case "/SendMobilePayOTP": return SendOtp(body);
                    case "/CheckMobilePayOTP": return CheckOtp(body);
                    case "/setup/merchant": return SetupMerchant(body);
                    case "/setup/service": return SetupService(body);
                    case "/setup/invoice": return SetupInvoice(body);
                    case "/BillersInq": return BillersInq(body);
                    case "/FetchInvoice": return FetchInvoice(body);
                    case "/PayInvoice": return PayInvoice(body);
                    case "/GetMerchantInvoiceBalance": return Balance(body);
                    case "/FetchLocalInvoice": return FetchLocalInvoice(body);
                    case "/GenerateMerchantCashMWOTP": return CashOtp(body, false);
                    case "/GenerateMerchantCashMWOTPMail": return CashOtp(body, true);
                    default: return null;
                }
            }
        }

        private static Reply Fail(string message)
        {
            return Reply.Ok(new { Success = false, Message = message });
        }

        private static string Hmac(params (string Name, string Value)[] fields)
        {
            var data = string.Join("&", fields.OrderBy(f => f.Name, StringComparer.Ordinal).Select(f => f.Name + "=" + f.Value));
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(SecretKey)))
            {
                return string.Concat(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)).Select(b => b.ToString("X2")));
            }
        }

        private static string Id(JToken value)
        {
            return value == null || value.Type == JTokenType.Null ? null : ((decimal)value).ToString("0");
        }

        private Order Find(JToken orderId)
        {
            long id;
            return long.TryParse((string)orderId, out id) ? orders.FirstOrDefault(o => o.Id == id) : null;
        }

        // An unpaid order past its expiry (yyyyMMddHHmm) becomes Expired.
        private static Order Refresh(Order order)
        {
            DateTime expiry;
            if (order != null && order.Status == 0 && DateTime.TryParseExact(order.ExpiryDateTime, "yyyyMMddHHmm", null, System.Globalization.DateTimeStyles.None, out expiry)
                && expiry < DateTime.Now)
            {
                order.Status = 4;
            }
            return order;
        }

        private static string Tlv(string tag, string value)
        {
            return tag + value.Length.ToString("00") + value;
        }

        private Reply InitiateOrder(JObject body)
        {
            string merchantId = Id(body["MerchantId"]), terminalId = Id(body["TerminalId"]);
            if (!string.Equals(Hmac(("TxnDateTime", (string)body["TxnDateTime"]), ("TerminalId", terminalId), ("MerchantId", merchantId)), (string)body["hmac"], StringComparison.OrdinalIgnoreCase))
            {
                return Fail("Invalid hmac");
            }
            if ((decimal?)body["Amount"] <= 0 || (decimal?)body["Amount"] == null)
            {
                return Fail("Invalid amount");
            }
            string yallaCode;
            do
            {
                yallaCode = random.Next(10000000, 99999999).ToString();
            }
            while (orders.Any(o => o.YallaCode == yallaCode));
            var order = new Order
            {
                Id = ++nextId,
                POID = Guid.NewGuid().ToString("N").ToUpperInvariant(),
                YallaCode = yallaCode,
                MerchantId = merchantId,
                MerchantName = (string)body["MerchantName"],
                TerminalId = terminalId,
                TerminalPublicKey = (string)body["TerminalPublicKey"],
                Amount = (decimal)body["Amount"],
                Currency = (int)body["Currency"],
                BillerRefNumber = (string)body["BillerRefNumber"],
                CallBackURL = (string)body["CallBackURL"],
                ExpiryDateTime = (string)body["ExpiryDateTime"],
                NotificationMethod = (int?)body["NotificationMethod"] ?? 0,
                NotificationValue = (string)body["NotificationValue"],
                PayerName = (string)body["PayerName"],
                PayerAddress = (string)body["PayerAddress"],
                PreferredDate = (string)body["PreferredDate"],
                PaymentMethod = (int?)body["PaymentMethod"] ?? 0,
                MaxNumberOfPayment = Math.Max((int?)body["MaxNumberOfPayment"] ?? 1, 1),
                Description = (string)body["Description"],
                InsertionDateTime = DateTime.Now
            };
            orders.Add(order);
            var payLinkUrl = (string)body["MerchantPayLinkUrl"];
            var url = (string.IsNullOrEmpty(payLinkUrl) ? (string)body["BankURL"] ?? "" : payLinkUrl).TrimEnd('/') + "?POID=" + order.POID;
            string isoQr = null;
            if ((bool?)body["IsmVisa"] == true || (bool?)body["IsTahweel"] == true)
            {
                isoQr = Tlv("00", "01") + Tlv("01", "12") + Tlv("26", Tlv("00", "INVC") + Tlv("01", order.POID)) + Tlv("53", order.Currency.ToString("000"))
                    + Tlv("54", order.Amount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)) + Tlv("59", order.MerchantName ?? "") + Tlv("62", Tlv("05", order.YallaCode));
            }
            return Reply.Ok(new { Success = true, OrderId = order.Id, OrderRefId = order.POID, OrderURL = url, ISOQR = isoQr });
        }

        private Reply Details(Order order)
        {
            if (Refresh(order) == null)
            {
                return Fail("Order not found");
            }
            order.DateTimeFirstlyOpened = order.DateTimeFirstlyOpened ?? DateTime.Now;
            return Reply.Ok(new
            {
                Success = true,
                order.Id,
                order.OrderStatus,
                IsPaid = order.Status == 1,
                order.MerchantId,
                order.MerchantName,
                order.TerminalId,
                order.TerminalPublicKey,
                order.Amount,
                order.Currency,
                order.BillerRefNumber,
                order.CallBackURL,
                order.NotificationMethod,
                order.NotificationValue,
                order.PayerName,
                order.PayerAddress,
                order.PreferredDate,
                order.PaymentMethod,
                order.MaxNumberOfPayment,
                order.ExpiryDateTime,
                CreationTime = order.InsertionDateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                order.Description,
                order.YallaCode
            });
        }

        private Reply GetOrderStatus(JObject body)
        {
            if (!string.Equals(Hmac(("OrderId", (string)body["OrderId"]), ("TxnDateTime", (string)body["TxnDateTime"])), (string)body["hmac"], StringComparison.OrdinalIgnoreCase))
            {
                return Fail("Invalid hmac");
            }
            var order = Refresh(Find(body["OrderId"]));
            if (order == null)
            {
                return Fail("Order not found");
            }
            var last = order.Payments.LastOrDefault();
            return Reply.Ok(new { Success = true, order.OrderStatus, OrderStatusCode = order.Status, TransactionRefNo = last?.PaymentRefNumber, last?.BraroNiaTxnSource });
        }

        private Reply Cancel(JObject body)
        {
            var order = Refresh(Find(body["OrderId"]));
            if (order == null)
            {
                return Fail("Order not found");
            }
            if (order.Status != 0)
            {
                return Fail("Order is " + order.OrderStatus);
            }
            order.Status = (int?)body["Status"] ?? 3;
            return Reply.Ok(new { Success = true });
        }

        private Reply Confirm(JObject body)
        {
            var order = Refresh(Find(body["OrderId"]));
            if (order == null)
            {
                return Fail("Order not found");
            }
            if (order.Status != 0 && order.Status != 2)
            {
                return Fail("Order is " + order.OrderStatus);
            }
            var reference = (string)body["PaymentRefNumber"];
            if (order.Payments.Any(p => p.PaymentRefNumber == reference))
            {
                return Fail("Payment " + reference + " is already confirmed");
            }
            order.Payments.Add(new Payment
            {
                OrderId = order.Id,
                BillerRefNumber = order.BillerRefNumber,
                Amount = order.Amount,
                Currency = order.Currency,
                PaymentRefNumber = reference,
                BraroNiaTxnSource = (string)body["BraroNiaTxnSource"],
                MerchantEmail = (string)body["MerchantEmail"],
                PaymentDateTime = DateTime.Now
            });
            order.Status = order.Payments.Count >= order.MaxNumberOfPayment ? 1 : 2;
            return Reply.Ok(new { Success = true });
        }

        private Reply GetLastOrder(JObject body)
        {
            var terminalId = Id(body["TerminalId"]);
            var order = orders.Where(o => o.TerminalId == terminalId && Refresh(o).Status == 0).OrderByDescending(o => o.Id).FirstOrDefault();
            if (order == null)
            {
                return Fail("The terminal has no open order");
            }
            return Reply.Ok(new { Success = true, OrderId = order.Id, order.Amount, order.Currency, order.BillerRefNumber, order.PayerName,
                TxnDateTime = order.InsertionDateTime.ToString("yyyyMMddHHmmss") });
        }

        private static IEnumerable<T> Page<T>(IEnumerable<T> items, JObject body)
        {
            int size = (int?)body["PageSize"] ?? 0, page = Math.Max((int?)body["CurrentPage"] ?? 1, 1);
            return size > 0 ? items.Skip((page - 1) * size).Take(size) : items;
        }

        private Reply SearchOrders(JObject body)
        {
            string merchantId = Id(body["MerchantId"]), terminalId = Id(body["TerminalId"]), reference = (string)body["MerchantReference"];
            DateTime? from = (DateTime?)body["InsertionDateFrom"], to = (DateTime?)body["InsertionDateTo"];
            int? status = (int?)body["PaymentStatus"];
            var found = orders.Where(o => o.MerchantId == merchantId && (terminalId == null || o.TerminalId == terminalId) && Refresh(o) != null
                && (from == null || o.InsertionDateTime >= from) && (to == null || o.InsertionDateTime <= to) && (status == null || o.Status == status)
                && (string.IsNullOrEmpty(reference) || (o.BillerRefNumber ?? "").Contains(reference))).ToList();
            Func<Order, object> key = o => (string)body["SortCol"] == "Amount" ? (object)o.Amount : o.Id;
            var sorted = "asc".Equals((string)body["SortDir"], StringComparison.OrdinalIgnoreCase) ? found.OrderBy(key) : found.OrderByDescending(key);
            return Reply.Ok(new
            {
                Success = true,
                TotalCount = found.Count,
                TotalPaidCount = found.Count(o => o.Status == 1),
                TotalPaidAmount = found.Where(o => o.Status == 1).Sum(o => o.Payments.Sum(p => p.Amount)),
                TotalPartiallyPaidCount = found.Count(o => o.Status == 2),
                TotalPartiallyPaidAmount = found.Where(o => o.Status == 2).Sum(o => o.Payments.Sum(p => p.Amount)),
                TotalDueCount = found.Count(o => o.Status == 0),
                TotalDueAmount = found.Where(o => o.Status == 0).Sum(o => o.Amount),
                OrdersList = Page(sorted, body).Select(o => new
                {
                    o.Id,
                    OrderKey = o.POID,
                    o.Amount,
                    FormatedAmount = o.Amount.ToString("N2", System.Globalization.CultureInfo.InvariantCulture),
                    o.Currency,
                    o.BillerRefNumber,
                    o.PayerName,
                    o.PaymentMethod,
                    TerminalId = long.Parse(o.TerminalId),
                    o.OrderStatus,
                    o.MaxNumberOfPayment,
                    NumberOfPayment = o.Payments.Count,
                    o.InsertionDateTime,
                    o.DateTimeFirstlyOpened
                })
            });
        }

        private Reply SearchPayments(JObject body)
        {
            string merchantId = Id(body["MerchantId"]), terminalId = Id(body["TerminalId"]);
            long? orderId = (long?)body["OrderId"];
            DateTime? from = (DateTime?)body["PaymentDateFrom"], to = (DateTime?)body["PaymentDateTo"];
            var found = orders.Where(o => o.MerchantId == merchantId && o.TerminalId == terminalId && (orderId == null || o.Id == orderId))
                .SelectMany(o => o.Payments).Where(p => (from == null || p.PaymentDateTime >= from) && (to == null || p.PaymentDateTime <= to))
                .OrderByDescending(p => p.PaymentDateTime).ToList();
            return Reply.Ok(new { Success = true, TotalCount = found.Count, TotalAmount = found.Sum(p => p.Amount), PaymentsList = Page(found, body) });
        }

        private Reply PayOnDelivery(JObject body)
        {
            var order = Refresh(Find(body["OrderId"]));
            if (order == null)
            {
                return Fail("Order not found");
            }
            if (order.Status != 0)
            {
                return Fail("Order is " + order.OrderStatus);
            }
            order.PayOnDelivery = true;
            order.PayerName = (string)body["PayerName"] ?? order.PayerName;
            order.PayerAddress = (string)body["PayerAddress"] ?? order.PayerAddress;
            order.PreferredDate = (string)body["PreferredDate"] ?? order.PreferredDate;
            order.NotificationValue = (string)body["NotificationValue"] ?? order.NotificationValue;
            return Reply.Ok(new { Success = true, order.Id, order.PayerName, order.PayerAddress });
        }

        private Reply SendOtp(JObject body)
        {
            var order = Refresh(orders.FirstOrDefault(o => o.POID == (string)body["POID"]));
            var mobile = (string)body["MobileNumber"];
            if (order == null)
            {
                return Fail("Order not found");
            }
            if (order.Status != 0 && order.Status != 2)
            {
                return Fail("Order is " + order.OrderStatus);
            }
            if (string.IsNullOrWhiteSpace(mobile))
            {
                return Fail("Mobile number is required");
            }
            var otp = new Otp { Id = ++nextId, MobileNumber = mobile, Code = random.Next(100000, 999999).ToString(), Sent = DateTime.Now };
            var text = string.Format("Your code to pay {0} {1} to {2} is {3}", body["Amount"], body["Currency"], body["MerchantName"], otp.Code);
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                var port = Environment.GetEnvironmentVariable("HOSTS_PORT");
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.UploadString("http://127.0.0.1:" + (string.IsNullOrEmpty(port) ? "8090" : port) + "/sms/send",
                    JsonConvert.SerializeObject(new { Mobile = mobile, Text = text, Sender = "Invoice Cloud" }));
            }
            order.Otps.Add(otp);
            return Reply.Ok(new { Success = true, otp.Id });
        }

        // An OTP is good once, for five minutes, for the order and mobile number it was sent for.
        private Reply CheckOtp(JObject body)
        {
            var order = orders.FirstOrDefault(o => o.POID == (string)body["POID"]);
            var otp = order?.Otps.FirstOrDefault(o => o.Id == ((long?)body["Id"] ?? 0) && o.MobileNumber == (string)body["MobileNumber"]);
            if (otp == null || otp.Used || otp.Sent.AddMinutes(5) < DateTime.Now || otp.Code != (string)body["OTP"])
            {
                return Fail("Invalid or expired OTP");
            }
            otp.Used = true;
            return Reply.Ok(new { Success = true });
        }

        // A failed bill call carries an error ticket the caller can quote.
        private Reply Ticket(string message)
        {
            return Reply.Ok(new { Success = false, Message = message, ErrorTicket = "INVC-" + ++nextId });
        }

        private Reply SetupMerchant(JObject body)
        {
            var merchantId = Id(body["MerchantId"]);
            billMerchants[merchantId] = new BillMerchant
            {
                Balance = (decimal?)body["Balance"] ?? 0,
                CreditLimit = (decimal?)body["CreditLimit"] ?? 0,
                AllowMultiService = (bool?)body["AllowMultiService"] ?? false,
                DefaultCountry = (string)body["DefaultCountry"] ?? "EG",
                Mobile = (string)body["Mobile"],
                Email = (string)body["Email"]
            };
            return Reply.Ok(new { Success = true });
        }

        private Reply SetupService(JObject body)
        {
            var service = new BillService
            {
                Id = services.Count + 1,
                Name = (string)body["Name"],
                Category = (string)body["Category"],
                Biller = (string)body["Biller"],
                Country = (string)body["Country"] ?? "EG",
                IsCashOut = (bool?)body["IsCashOut"] ?? false,
                Commission = (decimal?)body["Commission"] ?? 0,
                Fields = body["Fields"]?.ToObject<List<string>>() ?? new List<string> { "Account" }
            };
            services.Add(service);
            catalogueVersion++;
            return Reply.Ok(new { Success = true, ServiceId = service.Id });
        }

        private Reply SetupInvoice(JObject body)
        {
            var service = services.FirstOrDefault(s => s.Id == ((int?)body["ServiceId"] ?? 0));
            if (service == null)
            {
                return Fail("Service not found");
            }
            var invoice = new Invoice
            {
                InvoiceNo = (string)body["InvoiceNo"] ?? "INV" + ++nextId,
                ServiceId = service.Id,
                Account = (string)body["Account"],
                AccountName = (string)body["AccountName"],
                Title = (string)body["Title"] ?? service.Name,
                InvoiceAmount = (decimal)body["InvoiceAmount"],
                InvoiceFees = (decimal?)body["InvoiceFees"] ?? 0,
                AllowPartialPayment = (bool?)body["AllowPartialPayment"] ?? false,
                IssueDate = DateTime.Today,
                DueDate = (DateTime?)body["DueDate"],
                Merchant = Id(body["MerchantId"]),
                AccountEmail = (string)body["AccountEmail"],
                AccountMobile = (string)body["AccountMobile"]
            };
            invoices.Add(invoice);
            return Reply.Ok(new { Success = true, invoice.InvoiceNo });
        }

        private Reply BillersInq(JObject body)
        {
            BillMerchant merchant;
            if (!billMerchants.TryGetValue(Id(body["MerchantId"]) ?? "", out merchant))
            {
                return Ticket("The merchant has no account at the invoice cloud");
            }
            bool cashOut = (bool?)body["GetCashOutServices"] ?? false;
            var open = services.Where(s => s.IsCashOut == cashOut).ToList();
            var billers = services.Select(s => s.Biller).Distinct().ToList();
            var categories = services.Select(s => s.Category).Distinct().ToList();
            return Reply.Ok(new
            {
                Success = true,
                Version = catalogueVersion,
                Categories = open.GroupBy(s => s.Category).Select(g => new
                {
                    Id = categories.IndexOf(g.Key) + 1,
                    Name = g.Key,
                    Billers = g.GroupBy(s => s.Biller).Select(b => new { Id = billers.IndexOf(b.Key) + 1, Name = b.Key, b.First().Country })
                }),
                Payments = open.Select(s => new
                {
                    s.Id,
                    s.Name,
                    BillerId = billers.IndexOf(s.Biller) + 1,
                    s.IsCashOut,
                    Fields = s.Fields.Select((f, i) => new { Id = i + 1, FieldName = f })
                }),
                merchant.AllowMultiService,
                IsCashOutServices = cashOut,
                GlobalCountries = services.Select(s => s.Country).Distinct(),
                merchant.DefaultCountry
            });
        }

        // The customer's account is the value of the service's first field (Id 1).
        private Reply FetchInvoice(JObject body)
        {
            if (!billMerchants.ContainsKey(Id(body["MerchantId"]) ?? ""))
            {
                return Ticket("The merchant has no account at the invoice cloud");
            }
            var service = services.FirstOrDefault(s => s.Id == ((int?)body["ServiceId"] ?? 0));
            if (service == null)
            {
                return Ticket("Service not found");
            }
            var account = (string)body["Fields"]?.FirstOrDefault(f => (int?)f["Id"] == 1)?["Value"];
            var all = invoices.Where(i => i.ServiceId == service.Id && i.Account == account).ToList();
            if (!all.Any())
            {
                return Ticket("No account " + account + " at " + service.Biller);
            }
            var due = all.Where(i => i.Left > 0).ToList();
            return Reply.Ok(new
            {
                Success = true,
                all[0].AccountName,
                AggregatorCommission = service.Commission,
                AccountDisplayInfo = service.Biller + " " + service.Fields[0] + " " + account,
                TotalCount = due.Count,
                Invoices = Page(due, body).Select(i => new
                {
                    Amount = i.Left,
                    i.InvoiceNo,
                    i.AllowPartialPayment,
                    DisplayInfo = i.Title + " " + i.InvoiceNo,
                    i.Title,
                    ValidationMsg = i.AllowPartialPayment ? "Pay up to " + i.Left.ToString("0.00") : "Pay " + i.Left.ToString("0.00") + " in full",
                    i.InvoiceFees,
                    i.InvoiceAmount,
                    i.DueDate,
                    i.IssueDate
                })
            });
        }

        // A merchant's own (local) invoice, by its number.
        private Reply FetchLocalInvoice(JObject body)
        {
            var invoice = invoices.FirstOrDefault(i => i.InvoiceNo == (string)body["InvoiceNumber"] && i.Merchant == Id(body["MerchantId"]));
            if (invoice == null)
            {
                return Fail("Invoice not found");
            }
            return Reply.Ok(new
            {
                Success = true,
                invoice.AccountName,
                Reference1 = invoice.Account,
                invoice.AccountEmail,
                AccountMobileNumber = invoice.AccountMobile,
                Invoices = new[]
                {
                    new { invoice.InvoiceNo, Amount = invoice.Left, Currency = "EGP", CurrencyCode = 818, invoice.IssueDate, invoice.DueDate, invoice.AllowPartialPayment, IsPaid = invoice.Left <= 0 }
                }
            });
        }

        // An OTP for the merchant to take a cash amount, sent to its mobile number or e-mail address.
        private Reply CashOtp(JObject body, bool byMail)
        {
            BillMerchant merchant;
            if (!billMerchants.TryGetValue(Id(body["MerchantId"]) ?? "", out merchant))
            {
                return Fail("The merchant has no account at the invoice cloud");
            }
            if (((decimal?)body["Amount"] ?? 0) <= 0)
            {
                return Fail("Invalid amount");
            }
            var code = random.Next(100000, 999999).ToString();
            var text = string.Format("Your code to take {0} in cash is {1}", body["Amount"], code);
            if (byMail)
            {
                if (string.IsNullOrEmpty(merchant.Email))
                {
                    return Fail("The merchant has no e-mail address");
                }
                using (var smtp = new System.Net.Mail.SmtpClient("127.0.0.1", 2525))
                {
                    smtp.Send("invoices@invoicecloud.example", merchant.Email, "Cash OTP", text);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(merchant.Mobile))
                {
                    return Fail("The merchant has no mobile number");
                }
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    var port = Environment.GetEnvironmentVariable("HOSTS_PORT");
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    client.UploadString("http://127.0.0.1:" + (string.IsNullOrEmpty(port) ? "8090" : port) + "/sms/send",
                        JsonConvert.SerializeObject(new { Mobile = merchant.Mobile, Text = text, Sender = "Invoice Cloud" }));
                }
            }
            merchant.CashOtps.Add(code);
            return Reply.Ok(new { Success = true });
        }

        // The amount is drawn from the merchant's balance, then from its credit.
        private Reply PayInvoice(JObject body)
        {
            BillMerchant merchant;
            if (!billMerchants.TryGetValue(Id(body["MerchantId"]) ?? "", out merchant))
            {
                return Ticket("The merchant has no account at the invoice cloud");
            }
            var invoice = invoices.FirstOrDefault(i => i.InvoiceNo == (string)body["InvoiceNumber"]);
            decimal amount = (decimal?)body["Amount"] ?? 0;
            if (invoice == null)
            {
                return Ticket("Invoice not found");
            }
            if (invoice.Left <= 0)
            {
                return Ticket("The invoice is already paid");
            }
            if (amount <= 0 || amount > invoice.Left || (amount < invoice.Left && !invoice.AllowPartialPayment))
            {
                return Ticket("The amount must be " + (invoice.AllowPartialPayment ? "up to " : "") + invoice.Left.ToString("0.00"));
            }
            if (amount > merchant.Balance + merchant.CreditLimit - merchant.CreditDue)
            {
                return Ticket("Insufficient balance");
            }
            decimal fromBalance = Math.Min(amount, merchant.Balance);
            merchant.Balance -= fromBalance;
            merchant.CreditDue += amount - fromBalance;
            invoice.Paid += amount;
            var service = services.First(s => s.Id == invoice.ServiceId);
            var reference = "REF" + ++nextId;
            return Reply.Ok(new
            {
                Success = true,
                DisplayInfo = invoice.Title + " " + invoice.InvoiceNo + (invoice.Left > 0 ? ", left " + invoice.Left.ToString("0.00") : ", paid"),
                invoice.InvoiceAmount,
                invoice.InvoiceFees,
                InvoiceTotalAmount = amount,
                ReferenceNumber = reference,
                InvoiceNumber = invoice.InvoiceNo,
                ExtraInformation = service.Biller + " " + invoice.Account,
                SMSReceipt = "Paid " + amount.ToString("0.00") + " to " + service.Biller + " for " + invoice.Title + " " + invoice.InvoiceNo + ", ref " + reference
            });
        }

        private Reply Balance(JObject body)
        {
            BillMerchant merchant;
            if (!billMerchants.TryGetValue(Id(body["MerchantId"]) ?? "", out merchant))
            {
                return Fail("The merchant has no account at the invoice cloud");
            }
            var credit = merchant.CreditLimit - merchant.CreditDue;
            return Reply.Ok(new
            {
                Success = true,
                DisplayInfo = "Balance " + merchant.Balance.ToString("0.00") + ", credit left " + credit.ToString("0.00"),
                AvailableBalance = merchant.Balance,
                AvaliableCreditLimit = credit,
                merchant.CreditDue
            });
        }
    }
}
