/*
 * Holds the normalized filters for a key search over chat history. Empty buyer and seller names
 * become null, and a start date on or before the fixed cutoff or an end date of today or later is
 * dropped to mean no bound. The key text is trimmed. For the private and public pattern and rule
 * search types, a database account is also resolved from the seller through AccountHelper.
 */
namespace EaseTalk.HistoryChatRecord.HistoryRecordViewer
{
    using EaseTalk.Common.Account;
    using Newtonsoft.Json;
    using System;

    internal class KeySearchCondition
    {
        /// <summary>
        /// The constructor always sets this to true; Searcher.FindStrings reads it to test each
        /// message line on its own instead of the whole message.
        /// </summary>
        public bool SearchBySentence;

        public KeySearchCondition(string buyerName, string sellerName, DateTime? startDate, DateTime? endDate, bool onlySearchQuestion, bool notRepeat, string keyString, KeySearchTypeEnum type, string seller)
        {
            this.SearchBySentence = true;
            this.BuyerName = (buyerName == "") ? null : buyerName;
            this.SellerName = (sellerName == "") ? null : sellerName;
            DateTime t = new DateTime(0x7d0, 1, 1);
            DateTime t2 = DateTime.Now.Date;
            if ((startDate != null) && (((DateTime)startDate) <= t))
            {
                startDate = null;
            }
            // DateTime.Now.Date is midnight today, so picking today as the end date leaves the
            // search open-ended up to now.
            if ((endDate != null) && (((DateTime)endDate) >= t2))
            {
                endDate = null;
            }
            this.StartDate = startDate;
            this.EndDate = endDate;
            this.OnlySearchQuestion = onlySearchQuestion;
            this.NotRepeat = notRepeat;
            // After this KeyString is never null; a null key becomes an empty string.
            this.KeyString = (keyString == null) ? "" : keyString.Trim();
            this.SearchType = type;
            this.Seller = seller;
            // Only the four private and public types set DbAccount; Keyword and the AllAccount
            // types leave it null.
            switch (type)
            {
                case KeySearchTypeEnum.PatternPrvAccount:
                    this.DbAccount = AccountHelper.GetPrivateDbAccount(this.Seller);
                    break;

                case KeySearchTypeEnum.PatternPubAccount:
                    this.DbAccount = AccountHelper.GetPublicDbAccount(this.Seller);
                    break;

                case KeySearchTypeEnum.RulePrvAccount:
                    this.DbAccount = AccountHelper.GetPrivateDbAccount(this.Seller);
                    break;

                case KeySearchTypeEnum.RulePubAccount:
                    this.DbAccount = AccountHelper.GetPublicDbAccount(this.Seller);
                    break;
            }
        }

        public string BuyerName { get; private set; }

        public string SellerName { get; private set; }

        public DateTime? StartDate { get; private set; }

        public DateTime? EndDate { get; private set; }

        public bool OnlySearchQuestion { get; private set; }

        public bool NotRepeat { get; private set; }

        /// <summary>
        /// KeyString and SearchType are left out when the condition is serialized with Json.NET;
        /// the other public properties are written.
        /// </summary>
        [JsonIgnore]
        public string KeyString { get; private set; }

        [JsonIgnore]
        public KeySearchTypeEnum SearchType { get; private set; }

        public string Seller { get; private set; }

        public string DbAccount { get; private set; }
    }
}
