/*
 * Builds the transaction summary and chart data for a PayLink merchant, optionally scoped to one
 * terminal, a channel and a date range. ExecuteInternal first works out which channels the
 * merchant or terminal may use, then turns the request's date, terminal and channel filters into
 * query arguments. One query returns per-channel totals that fill the response's count and amount
 * fields. When DurationType is set, a second query fills a bucketed dictionary for mobile display.
 * Otherwise a per-date query is folded into sorted per-channel series inside a timeline chart
 * model. Both branches read inherited request state (merchantChannel, requestMerchant,
 * requestTerminal) and reuse the same parsed filters.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Framework.Manager;
using SOLRANEX.DBHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// Generic PayLink operation whose request and response types must derive from
    /// BuildTransactionChartReq and BuildTransactionChartRes and have parameterless constructors.
    /// </summary>
    public class BuildTransactionChartService<T, R> : PayLinkOperationBase<T, R> where T : BuildTransactionChartReq, new()
        where R : BuildTransactionChartRes, new()
    {
        /// <summary>
        /// Fills responseParameter in place. Both branches set Success to true; the duration branch
        /// does so even when its chart query returns null.
        /// </summary>
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // These flags decide, further down in the timeline branch, whether a channel's series
            // is shown even when its total is zero.
            bool isCardAllow = false, isTahweelAllow = false, isMvisaAllow = false, isDispute = false, isPointAllow = false;
            isCardAllow = merchantChannel.IsAllowCard;
            isPointAllow = merchantChannel.IsAllowPoint;
            // A primary merchant takes Tahweel and mVisa permission from the merchant channel
            // alone. Any other caller also needs the terminal to enable the channel and not
            // suspend it.
            if (requestParameter.IsPrimaryMerchant)
            {
                isTahweelAllow = merchantChannel.IsTahweel;
                isMvisaAllow = merchantChannel.IsmVisa;
            }
            else
            {
                isTahweelAllow = requestTerminal.IsTahweel && !requestTerminal.SuspendTahweel && merchantChannel.IsTahweel;
                isMvisaAllow = requestTerminal.IsMVisa && !requestTerminal.SuspendmVisa && merchantChannel.IsmVisa;
            }
            // SVA-account merchants always get the Dispute series, even with no dispute amounts.
            if (requestMerchant.IsSVAAccount) { isDispute = true; }


            // The timeline branch attaches this model to the response. The duration branch never
            // uses it.
            var timelineModel = new Utilities.TimelineChartModel()
            {
                ChartID = "mVolumes",
                yTitle = "Transactions Filter",
                ChartTitle = "Transactions per Channel",
                SelectedRange = 0
            };

            // The "All Channels" series must sit at index 0, because the timeline branch fills
            // ChartSeriesList[0] with the combined totals.
            timelineModel.ChartSeriesList.Add(new Utilities.TimelineChartModel.ChartSeries()
            {
                TipTitle = "All Channels",
                ChartType = "line"
            });


            // These per-channel series are filled and added to the model only in the timeline
            // branch, and only when their channel qualifies.
            var cardChart = new Utilities.TimelineChartModel.ChartSeries()
            {
                TipTitle = "Card",
                ChartType = "line"
            };
            var tahweelChart = new Utilities.TimelineChartModel.ChartSeries()
            {
                TipTitle = "Tahweel",
                ChartType = "line"
            };
            var mVisaChart = new Utilities.TimelineChartModel.ChartSeries()
            {
                TipTitle = "mVisa",
                ChartType = "line"
            };
            var cashChart = new Utilities.TimelineChartModel.ChartSeries()
            {
                TipTitle = "Cash",
                ChartType = "line"
            };
            var disputeChart = new Utilities.TimelineChartModel.ChartSeries()
            {
                TipTitle = "Dispute",
                ChartType = "line"
            };
            var pointChart = new Utilities.TimelineChartModel.ChartSeries()
            {
                TipTitle = "Point",
                ChartType = "line"
            };
            DateTime? dateFrom = null;
            DateTime? dateTo = null;
            // ParseExact with a null provider uses the current culture. Any value not in exactly
            // yyyyMMdd form throws a FormatException instead of being ignored.
            if (!string.IsNullOrEmpty(requestParameter.DateFrom))
            {
                dateFrom = DateTime.ParseExact(requestParameter.DateFrom, "yyyyMMdd", null);
            }
            if (!string.IsNullOrEmpty(requestParameter.DateTo))
            {
                // The end date is moved to 23:59:59 of that day so that transactions during the
                // last day count. For example, "20240315" becomes 15 March 23:59:59.
                dateTo = DateTime.ParseExact(requestParameter.DateTo, "yyyyMMdd", null);
                dateTo = dateTo.Value.AddHours(23);
                dateTo = dateTo.Value.AddMinutes(59);
                dateTo = dateTo.Value.AddSeconds(59);
            }
            decimal? terminalId = null;
            // A primary merchant may filter by terminal, but only when FilterTerminalId parses to
            // a positive number. Otherwise terminalId stays null. A non-primary caller is always
            // limited to its own terminal.
            if (requestParameter.IsPrimaryMerchant)
            {
                if (decimal.TryParse(requestParameter.FilterTerminalId, out decimal terminalIdTemp) && terminalIdTemp > 0)
                {
                    terminalId = terminalIdTemp;
                }
            }
            else
            {
                terminalId = requestTerminal.TerminalId;
            }

            bool selectAllChannels = false;
            // If Channel does not parse, channel becomes 0 and the switch matches on that value.
            int.TryParse(requestParameter.Channel, out int channel);
            // One-column table of message-type IDs passed to the query helpers. CreditCard and QR
            // both include MT900. Any channel value not listed leaves the table empty and sets
            // selectAllChannels instead.
            var dtMTTypeList = new DataTable("MerchantIDList");
            dtMTTypeList.Columns.Add("ID", typeof(long));
            switch (channel)
            {
                case (int)TransactionChannel.CreditCard:
                    dtMTTypeList.Rows.Add(MessageTypeConstants.MT200);
                    dtMTTypeList.Rows.Add(MessageTypeConstants.MT100);
                    dtMTTypeList.Rows.Add(MessageTypeConstants.MT900);
                    break;
                case (int)TransactionChannel.Meeza:
                    dtMTTypeList.Rows.Add(MessageTypeConstants.MT700);
                    break;
                case (int)TransactionChannel.E_Voucher:
                    dtMTTypeList.Rows.Add(MessageTypeConstants.MT600);
                    dtMTTypeList.Rows.Add(MessageTypeConstants.MT610);
                    break;
                case (int)TransactionChannel.SmsPay:
                    dtMTTypeList.Rows.Add(MessageTypeConstants.MT300);
                    break;
                case (int)TransactionChannel.QR:
                    dtMTTypeList.Rows.Add(MessageTypeConstants.MT900);
                    break;
                case (int)TransactionChannel.REWARD:
                    dtMTTypeList.Rows.Add(MessageTypeConstants.MT220);
                    break;
                default:
                    selectAllChannels = true;
                    break;
            }

            // The same table, flag, terminal and dates feed both this totals query and the
            // per-date query in the timeline branch, so both views use identical filters.
            List<TransactionSelectByMerchantRef> tTransactionByMerchantRefIdAndNodeId_NEW = TransactionDBHelper.GetTransactionByMerchantRefIdAndNodeId_NEW(dtMTTypeList, selectAllChannels, requestMerchant.MerchantRefId, terminalId, dateFrom, dateTo, merchantNode: null, consumerMobile: requestParameter.ConsumerMobile, requestParameter.NetworkReference);
            // If the helper returns null, every total field of the response is left at whatever
            // value it had.
            if (tTransactionByMerchantRefIdAndNodeId_NEW != null)
            {
                // Each channel is found by a GroupName equal to the enum member's name. A missing
                // group gives a count of 0 and a null amount, and Convert.ToString turns a null
                // amount into an empty string.
                responseParameter.TotalCountCardTransaction = tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.Card.ToString()) == null ? 0 : tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.Card.ToString()).TotalCount;
                decimal? totalAmountCard = tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.Card.ToString()) == null ? default : tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.Card.ToString()).TotalAmount;
                responseParameter.TotalAmountCardTransaction = Convert.ToString(totalAmountCard);

                responseParameter.TotalCountPointTransaction = tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.Point.ToString()) == null ? 0 : tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.Point.ToString()).TotalCount;
                decimal? totalAmountPoint = tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.Point.ToString()) == null ? default : tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.Point.ToString()).TotalAmount;
                responseParameter.TotalAmountPointTransaction = Convert.ToString(totalAmountPoint);



                responseParameter.TotalCountTahweelTransaction = tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.Tahweel.ToString()) == null ? 0 : tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.Tahweel.ToString()).TotalCount;
                decimal? totalAmountTahweel = tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.Tahweel.ToString()) == null ? default : tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.Tahweel.ToString()).TotalAmount;
                responseParameter.TotalAmountTahweelTransaction = Convert.ToString(totalAmountTahweel);

                responseParameter.TotalCountmVisaTransaction = tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.mVisa.ToString()) == null ? 0 : tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.mVisa.ToString()).TotalCount;
                decimal? totalAmountmVisa = tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.mVisa.ToString()) == null ? default : tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.mVisa.ToString()).TotalAmount;
                responseParameter.TotalAmountmVisaTransaction = Convert.ToString(totalAmountmVisa);

                responseParameter.TotalCountDisputeTransaction = tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.Dispute.ToString()) == null ? 0 : tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.Dispute.ToString()).TotalCount;
                decimal? totalDisputeAmount = tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.Dispute.ToString()) == null ? default : tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.Dispute.ToString()).TotalAmount;
                responseParameter.TotalAmountDisputeTransaction = Convert.ToString(totalDisputeAmount);

                responseParameter.TotalCountCashTransaction = tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.Cash.ToString()) == null ? 0 : tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.Cash.ToString()).TotalCount;
                // Unlike the other channels, a missing Cash group falls back to decimal.Zero, so
                // its amount string is "0" rather than empty.
                decimal? totalCashAmount = tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.Cash.ToString()) == null ? decimal.Zero : tTransactionByMerchantRefIdAndNodeId_NEW.FirstOrDefault(t => t.GroupName == TransactionChannel.Cash.ToString()).TotalAmount;
                responseParameter.TotalAmountCashTransaction = Convert.ToString(totalCashAmount);

                // Null channel amounts count as zero here, so the grand total is always a number.
                // With Card 100 and Cash 20 and nothing else, it is "120".
                decimal? totalAmountAll = (totalAmountCard ?? 0) + (totalAmountTahweel ?? 0) + (totalAmountmVisa ?? 0) + (totalCashAmount ?? 0) + (totalDisputeAmount ?? 0) + (totalAmountPoint ?? 0);
                responseParameter.TotalAmountAllTransaction = Convert.ToString(totalAmountAll);
                responseParameter.TotalCountAllTransaction = responseParameter.TotalCountCardTransaction + responseParameter.TotalCountTahweelTransaction
                    + responseParameter.TotalCountmVisaTransaction + responseParameter.TotalCountCashTransaction + responseParameter.TotalCountDisputeTransaction
                    + responseParameter.TotalCountPointTransaction;

                // Tips and fees are summed over every returned group, not only the six named
                // channels. Their sum is reported together in TotalAmountTipsTransaction.
                decimal? totalAmountTipsAmount = tTransactionByMerchantRefIdAndNodeId_NEW.Sum(t => t.TotalTipsAmount);
                decimal? totalAmountFeesAmount = tTransactionByMerchantRefIdAndNodeId_NEW.Sum(t => t.TotalFeesAmount);
                decimal? totalTipsFeesAmount = totalAmountTipsAmount + totalAmountFeesAmount;
                responseParameter.TotalAmountTipsTransaction = Convert.ToString(totalTipsFeesAmount);
            }


            if (requestParameter.DurationType != null)
            {
                DateTime? startDate = null;
                DateTime? endDate = null;
                Dictionary<string, decimal> transactionRes = new Dictionary<string, decimal>();
                // get Totals by Duration Type
                responseParameter.TransactionsByDurationCategory = new Utilities.TimelineChartByDurationType() { DurationType = requestParameter.DurationType.ToString() };
                switch (requestParameter.DurationType)
                {
                    // Day runs from today's midnight to the last tick of today.
                    case DurationType.Day:
                        startDate = DateTime.Now.Date;
                        endDate = DateTime.Now.Date.AddDays(1).AddTicks(-1);
                        break;
                    case DurationType.Week:
                        // With a Sunday-first culture, a Wednesday gives 0 + 1 - 3 = -2 days,
                        // which is Monday. A Sunday takes the other branch, -6 days, which is also
                        // Monday. The end is seven days later minus one tick.
                        startDate = DateTime.Today.DayOfWeek != DayOfWeek.Sunday
                            ? DateTime.Today.AddDays((int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 1 - (int)DateTime.Today.DayOfWeek)
                            : DateTime.Today.AddDays(-6);
                        endDate = startDate.Value.AddDays(7).AddTicks(-1);
                        break;
                    case DurationType.Month:
                        var now = DateTime.Now;
                        startDate = new DateTime(now.Year, now.Month, 1);
                        // Month ends at midnight on the first day of the next month, not one tick
                        // before it.
                        endDate = startDate.Value.AddMonths(1);
                        break;
                    case DurationType.Custome:
                        // Custom reuses the parsed request dates, including the end-of-day
                        // adjustment; either can be null. Any other DurationType value leaves both
                        // bounds null.
                        startDate = dateFrom;
                        endDate = dateTo;
                        break;
                }

                // TotalAmountAllTransaction, set from the channel totals above, is overwritten
                // below with this query's total, but only when the query returns a list.
                var dayWeekMonthTrans = TransactionDBHelper.GetTransactionChartByDurationType(requestMerchant.MerchantRefId, (int)requestParameter.DurationType, terminalId, startDate, endDate);
                decimal totalAmountAllTrxByDate = default;
                if (dayWeekMonthTrans != null)
                {
                    // Day -> 2-hour slots
                    if (requestParameter.DurationType == DurationType.Day)
                    {
                        // Produces 13 keys, "00h" to "24h", each summing groups i and i + 1. For
                        // example, "14h" adds groups "14" and "15". Empty slots get 0, so every
                        // key is always present.
                        for (int i = 0; i <= 24; i += 2)
                        {
                            decimal totalAmountTrxByDate = default;
                            var allTransDay = dayWeekMonthTrans.FindAll(x => x.GroupName == i.ToString() || x.GroupName == (i + 1).ToString());
                            if (allTransDay.Count > 0)
                            {
                                totalAmountTrxByDate = allTransDay.Sum(x => x.TotalAmount);
                                totalAmountAllTrxByDate += totalAmountTrxByDate;
                            }
                            string hourKey;
                            if (i < 10)
                                hourKey = "0" + i.ToString() + "h";
                            else
                                hourKey = i.ToString() + "h";
                            transactionRes.Add(hourKey, totalAmountTrxByDate);
                        }
                    }
                    // Week -> days
                    else if (requestParameter.DurationType == DurationType.Week)
                    {
                        // Enum.GetValues returns values in ascending order, so the dictionary
                        // keeps the enum's day order. A day with no matching group is added with
                        // 0.
                        foreach (int day in Enum.GetValues(typeof(WeekDaysForTransactionChartEnum)))
                        {
                            // The enum value is added to the week's start date, and its day-of-month
                            // is matched. For example, start 12 with value 2 matches group "14", and
                            // start 30 with value 2 in a 31-day month matches group "1".
                            int curDay = startDate.Value.AddDays(day).Day;
                            var allTransDay = dayWeekMonthTrans.Find(x => x.GroupName == curDay.ToString());
                            if (allTransDay != null)
                            {
                                transactionRes.Add(Enum.GetName(typeof(WeekDaysForTransactionChartEnum), day), allTransDay.TotalAmount);
                                totalAmountAllTrxByDate += allTransDay.TotalAmount;
                            }
                            else
                                transactionRes.Add(Enum.GetName(typeof(WeekDaysForTransactionChartEnum), day), decimal.Zero);
                        }
                    }
                    // Month -> 4w/5w
                    else if (requestParameter.DurationType == DurationType.Month)
                    {
                        // A month counts as five weeks when more than one day spills past four
                        // full weeks. Thus 31 % 7 = 3 and 30 % 7 = 2 give 5, while 29 % 7 = 1 and
                        // 28 % 7 = 0 give 4.
                        int daysInMonth = DateTime.DaysInMonth(startDate.Value.Year, startDate.Value.Month);
                        int numberOfWeeksInCalMonth = daysInMonth % 7 > 1 ? 5 : 4;
                        for (int i = 1; i <= numberOfWeeksInCalMonth; i++)
                        {
                            decimal totalAmountTrxByDate = default;
                            // Week groups are matched by the numbers "1" to "5", and each key is
                            // the name of the MonthWeeksForTransactionChartEnum member cast from
                            // i.
                            List<TransactionChartByDurationType> allTransDay = dayWeekMonthTrans.FindAll(x => x.GroupName == i.ToString());
                            if (allTransDay.Count > 0)
                            {
                                totalAmountTrxByDate = allTransDay.Sum(x => x.TotalAmount);
                                totalAmountAllTrxByDate += totalAmountTrxByDate;
                            }
                            transactionRes.Add(((MonthWeeksForTransactionChartEnum)i).ToString(), totalAmountTrxByDate);
                        }
                    }
                    else if (requestParameter.DurationType == DurationType.Custome)
                    {
                        // Custom has a single "Total" entry, added only when rows exist. An empty
                        // result leaves the dictionary empty and the total at 0.
                        List<TransactionChartByDurationType> allTransDay = dayWeekMonthTrans;
                        if (allTransDay.Count > 0)
                        {
                            totalAmountAllTrxByDate = allTransDay.Sum(x => x.TotalAmount);
                            transactionRes.Add(TotalDaysForTransactionChartEnum.Total.ToString(), totalAmountAllTrxByDate);
                        }
                    }
                    responseParameter.TransactionsByDurationCategory.ChartDataMobile = transactionRes;
                    responseParameter.TotalAmountAllTransaction = totalAmountAllTrxByDate.ToString();
                }
                responseParameter.Success = true;
            }
            else
            {
                // One date-keyed SortedList per series, so every series keeps its points in
                // ascending date order. SortedList.Add throws if a date is added twice to the same
                // list.
                SortedList<DateTime, long> allChannels = new SortedList<DateTime, long>();
                SortedList<DateTime, long> cards = new SortedList<DateTime, long>();
                SortedList<DateTime, long> tahweels = new SortedList<DateTime, long>();
                SortedList<DateTime, long> mvisas = new SortedList<DateTime, long>();
                SortedList<DateTime, long> cashes = new SortedList<DateTime, long>();
                SortedList<DateTime, long> disputes = new SortedList<DateTime, long>();
                SortedList<DateTime, long> points = new SortedList<DateTime, long>();

                // Returns rows of date, group name and amount, with the same filters as the totals
                // query but without NetworkReference.
                List<TransactionSelectByMerchantRefDate> tTransactionSelectByMerchantRefIdAndTerminalId_NEWDate = TransactionDBHelper.GetTransactionSelectByMerchantRefIdAndTerminalId_NEWDate(dtMTTypeList, selectAllChannels, requestMerchant.MerchantRefId, terminalId, dateFrom, dateTo, merchantNode: null, consumerMobile: requestParameter.ConsumerMobile);
                // A range within one calendar month (same year and month) is marked as days.
                if (dateFrom.HasValue && dateTo.HasValue && dateFrom.Value.Year == dateTo.Value.Year && dateFrom.Value.Month == dateTo.Value.Month)
                {
                    responseParameter.IsDays = true;
                }
                // Starts as the current time and is replaced with the first row's date when rows
                // exist, so that the first row does not trigger a flush.
                DateTime cMonth = DateTime.Now;

                if (tTransactionSelectByMerchantRefIdAndTerminalId_NEWDate != null && tTransactionSelectByMerchantRefIdAndTerminalId_NEWDate.Any())
                {
                    cMonth = tTransactionSelectByMerchantRefIdAndTerminalId_NEWDate[0].TDate;
                }

                if (tTransactionSelectByMerchantRefIdAndTerminalId_NEWDate != null && tTransactionSelectByMerchantRefIdAndTerminalId_NEWDate.Any())
                {
                    // Pads the data so that every non-blank group has a row on every date present.
                    // If Card has rows on the 1st and 2nd but Cash only on the 2nd, a Cash row for
                    // the 1st is added with only GroupName and TDate set.
                    var grouped = tTransactionSelectByMerchantRefIdAndTerminalId_NEWDate.Where(s => !String.IsNullOrWhiteSpace(s.GroupName)).Select(s => s.GroupName).Distinct().ToList();
                    if (grouped != null && grouped.Any())
                    {
                        var dated = tTransactionSelectByMerchantRefIdAndTerminalId_NEWDate.Select(s => s.TDate).Distinct().ToList();
                        if (dated != null && dated.Any())
                        {
                            foreach (var groupName in grouped)
                            {
                                foreach (var item in dated)
                                {
                                    if (!tTransactionSelectByMerchantRefIdAndTerminalId_NEWDate.Any(s => s.GroupName == groupName && s.TDate == item))
                                    {
                                        tTransactionSelectByMerchantRefIdAndTerminalId_NEWDate.Add(new TransactionSelectByMerchantRefDate() { GroupName = groupName, TDate = item });
                                    }
                                }
                            }
                        }
                        //order by date
                        tTransactionSelectByMerchantRefIdAndTerminalId_NEWDate = tTransactionSelectByMerchantRefIdAndTerminalId_NEWDate.OrderBy(s => s.TDate).ToList();
                    }
                }

                // These are running values for the current date: cd card, th Tahweel, mv mVisa, cs
                // cash, ds dispute, pt point, and tt their sum.
                long cd = 0; long th = 0; long tt = 0; long cs = 0; long mv = 0; long ds = 0; long pt = 0;

                foreach (var channelTotal in tTransactionSelectByMerchantRefIdAndTerminalId_NEWDate)
                {
                    // When the date changes, the finished date's values are written to every
                    // series. Only tt is reset. The padding makes each listed group appear on
                    // every date, so each channel variable is reassigned before the next flush.
                    if (DateTime.Compare(channelTotal.TDate, cMonth) != 0)
                    {
                        allChannels.Add(cMonth, tt);
                        cards.Add(cMonth, cd);
                        tahweels.Add(cMonth, th);
                        mvisas.Add(cMonth, mv);
                        cashes.Add(cMonth, cs);
                        disputes.Add(cMonth, ds);
                        points.Add(cMonth, pt);
                        cMonth = channelTotal.TDate;
                        tt = 0;
                    }
                    // Amounts are cast to long, which drops any fraction: 12.75 becomes 12.
                    if (channelTotal.GroupName == TransactionChannel.Card.ToString())
                        cd = (long)channelTotal.TotalAmount;
                    else if (channelTotal.GroupName == TransactionChannel.Tahweel.ToString())
                        th = (long)channelTotal.TotalAmount;
                    else if (channelTotal.GroupName == TransactionChannel.mVisa.ToString())
                        mv = (long)channelTotal.TotalAmount;
                    else if (channelTotal.GroupName == TransactionChannel.Cash.ToString())
                        cs = (long)channelTotal.TotalAmount;
                    else if (channelTotal.GroupName == TransactionChannel.Dispute.ToString())
                        ds = (long)channelTotal.TotalAmount;
                    else if (channelTotal.GroupName == TransactionChannel.Point.ToString())
                        pt = (long)channelTotal.TotalAmount;
                    // Recomputed after every row, so at a flush tt equals the six channel values
                    // for that date. For example, Card 100 and Cash 20 on one date flush All
                    // Channels as 120.
                    tt = cd + th + mv + cs + ds + pt;
                }

                // Flushes the last date, which the loop never writes because no later date follows
                // it. An empty list adds no points.
                if (tTransactionSelectByMerchantRefIdAndTerminalId_NEWDate != null && tTransactionSelectByMerchantRefIdAndTerminalId_NEWDate.Count() > 0)
                {
                    allChannels.Add(cMonth, tt);
                    cards.Add(cMonth, cd);
                    tahweels.Add(cMonth, th);
                    mvisas.Add(cMonth, mv);
                    cashes.Add(cMonth, cs);
                    disputes.Add(cMonth, ds);
                    points.Add(cMonth, pt);
                }

                // The All Channels series is always built, even with no points.
                timelineModel.ChartSeriesList[0].BuildMobileChartData(allChannels, responseParameter.IsDays, dateFrom, dateTo);

                // A channel series is added when its amounts sum above zero or the channel is
                // allowed. The non-short-circuit | evaluates both sides, which gives the same
                // result here.
                if ((cards.Sum(t => t.Value) > 0) | isCardAllow)
                {
                    cardChart.BuildMobileChartData(cards, responseParameter.IsDays, dateFrom, dateTo);
                    timelineModel.ChartSeriesList.Add(cardChart);
                }

                if ((tahweels.Sum(t => t.Value) > 0) | isTahweelAllow)
                {
                    tahweelChart.BuildMobileChartData(tahweels, responseParameter.IsDays, dateFrom, dateTo);
                    timelineModel.ChartSeriesList.Add(tahweelChart);
                }
                if ((mvisas.Sum(t => t.Value) > 0) | isMvisaAllow)
                {
                    mVisaChart.BuildMobileChartData(mvisas, responseParameter.IsDays, dateFrom, dateTo);
                    timelineModel.ChartSeriesList.Add(mVisaChart);
                }

                // Cash has no permission flag, so its series appears only when cash amounts are
                // positive.
                if (cashes.Sum(t => t.Value) > 0)
                {
                    cashChart.BuildMobileChartData(cashes, responseParameter.IsDays, dateFrom, dateTo);
                    timelineModel.ChartSeriesList.Add(cashChart);
                }

                // Dispute is shown either for positive amounts or for any SVA-account merchant,
                // through isDispute.
                if ((disputes.Sum(t => t.Value) > 0) | isDispute)
                {
                    disputeChart.BuildMobileChartData(disputes, responseParameter.IsDays, dateFrom, dateTo);
                    timelineModel.ChartSeriesList.Add(disputeChart);
                }
                if ((points.Sum(t => t.Value) > 0) | isPointAllow)
                {
                    pointChart.BuildMobileChartData(points, responseParameter.IsDays, dateFrom, dateTo);
                    timelineModel.ChartSeriesList.Add(pointChart);
                }

                // Series appear in fixed order after All Channels: card, Tahweel, mVisa, cash,
                // dispute, point. Channels that do not qualify are skipped.
                responseParameter.TransactionsTimeline = timelineModel;
                responseParameter.Success = true;
            }
        }
    }
}
