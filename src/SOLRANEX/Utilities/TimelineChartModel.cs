using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SOLRANEX.Utilities
{
    /// <summary>The dashboard's timeline: one series per channel (the first for all channels), each a point per day or month.</summary>
    public class TimelineChartModel
    {
        public string ChartID { get; set; }
        public string yTitle { get; set; }
        public string ChartTitle { get; set; }
        public int SelectedRange { get; set; }
        public List<ChartSeries> ChartSeriesList { get; set; } = new List<ChartSeries>();

        public class ChartSeries
        {
            public string TipTitle { get; set; }
            public string ChartType { get; set; }
            /// <summary>The labels (dd/MM for days, MM/yyyy for months) and the amounts.</summary>
            public Dictionary<string, long> ChartData { get; set; } = new Dictionary<string, long>();

            /// <summary>
            /// A point per day (isDays) or month from dateFrom (else the first date) to dateTo (else the last date), 0 where
            /// nothing was taken; a month's point is the sum of its days.
            /// </summary>
            public void BuildMobileChartData(SortedList<DateTime, long> data, bool isDays, DateTime? dateFrom, DateTime? dateTo)
            {
                ChartData.Clear();
                if (data.Count == 0 && (!dateFrom.HasValue || !dateTo.HasValue))
                {
                    return;
                }
                DateTime from = (dateFrom ?? data.Keys.First()).Date, to = (dateTo ?? data.Keys.Last()).Date;
                for (var day = isDays ? from : new DateTime(from.Year, from.Month, 1); day <= to; day = isDays ? day.AddDays(1) : day.AddMonths(1))
                {
                    var next = isDays ? day.AddDays(1) : day.AddMonths(1);
                    ChartData[day.ToString(isDays ? "dd/MM" : "MM/yyyy", CultureInfo.InvariantCulture)] = data.Where(d => d.Key >= day && d.Key < next).Sum(d => d.Value);
                }
            }
        }
    }

    /// <summary>The mobile chart of one period: an amount per label (2-hour slot, day of the week, week of the month, or total).</summary>
    public class TimelineChartByDurationType
    {
        public string DurationType { get; set; }
        public Dictionary<string, decimal> ChartDataMobile { get; set; }
    }
}
