/*
 * Holds buyer, seller and date filters for browsing history, normalized like KeySearchCondition:
 * empty names become null, and a start date on or before the fixed cutoff or an end date of today
 * or later becomes null, meaning unbounded.
 */
namespace EaseTalk.HistoryChatRecord.HistoryRecordViewer
{
    using System;

    internal class LookSearchCondition
    {
        public LookSearchCondition(string buyerName, string sellerName, DateTime? startDate, DateTime? endDate)
        {
            this.BuyerName = (buyerName == "") ? null : buyerName;
            this.SellerName = (sellerName == "") ? null : sellerName;
            DateTime t = new DateTime(0x7d0, 1, 1);
            DateTime t2 = DateTime.Now.Date;
            if ((startDate != null) && (((DateTime)startDate) <= t))
            {
                startDate = null;
            }
            // DateTime.Now.Date is midnight today, so any end date from today on is dropped.
            if ((endDate != null) && (((DateTime)endDate) >= t2))
            {
                endDate = null;
            }
            this.StartDate = startDate;
            this.EndDate = endDate;
        }

        public string BuyerName { get; private set; }

        public string SellerName { get; private set; }

        public DateTime? StartDate { get; private set; }

        public DateTime? EndDate { get; private set; }
    }
}
