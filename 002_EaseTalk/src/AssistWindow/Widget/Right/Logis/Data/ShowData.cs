/*
 * Holds what the logistics panel shows for one buyer: a list of receiver addresses, each with its
 * sender areas, order counts, weights and description texts per order state, edit flags and two
 * partner lists. Order weights are kept in grams, with -1 meaning unknown. GetWeight prefers a
 * weight the user entered through AddrModiHelper; otherwise it derives kilograms from the order
 * weights. GetWeightDesc builds the matching text.
 */
using System;
using System.Collections.Generic;

namespace EaseTalk.AssistWindow.Widget.Right.Logis.Data
{
    public class ShowData
    {
        public class ShowAddr
        {
            public List<Area3Level> SendAreas;
            public string RecieveAddr;
            public Area3Level RecieveArea;
            public int UnpayCount;
            public int UnSendCount;
            public int UnRecieveCount;
            public int OtherCount;
            /// <summary>
            /// Weights in grams per order state; -1 means unknown, and the conversion to Kg happens
            /// only when reading them.
            /// </summary>
            public double UnpayWeight;
            public double UnsendWeight;
            public double UnrecieveWeight;
            public double OtherWeight;
            public string UnPayDesc;
            public string UnSendDesc;
            public string UnRecieveDesc;
            public string OtherDesc;
            public double Weight;
            public bool IsRecieveAreaModi;
            public bool IsSendAreaModi;
            public bool IsWeightModi;
            public List<PartnerItem> PartnerLogisList;
            public List<PartnerItem> OtherLogisList;
            public const string UnknowWeightStr = "重量未知";
            public ShowAddr()
            {
                RecieveAddr = "";
                RecieveArea = new Area3Level("", "", "");
                UnpayCount = 0;
                UnSendCount = 0;
                UnRecieveCount = 0;
                OtherCount = 0;
                UnpayWeight = -1;
                UnsendWeight = -1;
                UnrecieveWeight = -1;
                OtherWeight = -1;
                UnPayDesc = "";
                UnSendDesc = "";
                UnRecieveDesc = "";
                OtherDesc = "";
                Weight = -1;
                IsRecieveAreaModi = false;
                IsSendAreaModi = false;
                IsWeightModi = false;

                PartnerLogisList = new List<PartnerItem>();
                OtherLogisList = new List<PartnerItem>();
            }
            internal void InsertSendArea(Area3Level a)
            {
                if (SendAreas == null)
                    SendAreas = new List<Area3Level>();
                // Every earlier entry equal to a is removed so that a ends up at the front of the
                // list.
                for (int i = 0; i < SendAreas.Count; i++)
                {
                    if (SendAreas[i].IsEqual(a))
                        SendAreas.RemoveAt(i);
                }
                SendAreas.Insert(0, a);
            }

            internal string GetWeightString(string buyer)
            {
                double weight = GetWeight(buyer);
                // A negative weight means unknown and is shown with the fixed unknown-weight text.
                string strWeight = "重量未知";
                if (weight >= 0)
                    strWeight = weight.ToString();
                return strWeight;
            }
            /// <summary>
            /// 返回Kg
            /// </summary>
            /// <param name="buyer"></param>
            /// <returns></returns>
            public double GetWeight(string buyer)
            {
                double value = -1;
                // A user-entered weight is looked up by buyer and receiver address; ModiWeight -1
                // means none was entered, so the order weights are used.
                var a = AddrModiHelper.GetModiInfo(buyer, RecieveAddr);
                if (a == null || a.ModiWeight == -1)
                {
                    value = GetWeightFromOrders();
                }
                else
                {
                    value = a.ModiWeight;
                }
                return value;
            }
            /// <summary>
            /// 返回 Kg
            /// </summary>
            /// <returns></returns>
            public double GetWeightFromOrders()
            {
                // Exactly one state at most is chosen, in the order unsent, unpaid, unreceived,
                // other: the first whose weight is positive.
                var hadUnpay = false;
                var hadUnsend = UnsendWeight > 0;
                var hadUnrecieve = false;
                var hadOther = false;
                if (!hadUnsend)
                {
                    hadUnpay = UnpayWeight > 0;
                    if (!hadUnpay)
                    {
                        hadUnrecieve = UnrecieveWeight > 0;
                        if (!hadUnrecieve)
                        {
                            hadOther = OtherWeight > 0;
                        }
                    }
                }
                // If no state has a positive weight, the result is 0, or -1 when every weight is
                // unknown.
                double weight = UnpayWeight < 0 && UnsendWeight < 0 && UnrecieveWeight < 0 && OtherWeight < 0 ? -1 : 0;
                if (hadUnpay && UnpayWeight < 0 ||
                    hadUnsend && UnsendWeight < 0 ||
                    hadUnrecieve && UnrecieveWeight < 0 ||
                    hadOther && OtherWeight < 0)
                    weight = -1;
                else
                {
                    if (hadUnpay)
                        weight += UnpayWeight;
                    if (hadUnsend)
                        weight += UnsendWeight;
                    if (hadUnrecieve)
                        weight += UnrecieveWeight;
                    if (hadOther)
                        weight += OtherWeight;
                }
                // Example: UnsendWeight 2500 selects the unsent state, giving 0 + 2500 = 2500 g
                // and a result of 2.5 Kg; with UnpayWeight 0 and the rest -1, nothing is chosen
                // and the result stays 0.
                if (weight > 0)
                    weight /= 1000;
                return weight;
            }

            public string GetWeightDesc(string buyer)
            {
                string ret = "";
                
                var a = AddrModiHelper.GetModiInfo(buyer, RecieveAddr);
                if (a == null || a.ModiWeight == -1)
                {
                    ret = GetWeightDescFromOrders();
                }
                else
                {
                    // When the user entered a weight, no per-state breakdown is shown.
                    ret = "";
                }
                // Trim removes the leading newline that each appended block starts with.
                return ret.Trim();
            }

            /// <summary>
            /// Uses the same state choice as GetWeightFromOrders, so the text describes the same
            /// single state whose weight is used.
            /// </summary>
            private string GetWeightDescFromOrders()
            {
                var hadUnpay = false;
                var hadUnsend = UnsendWeight > 0;
                var hadUnrecieve = false;
                var hadOther = false;
                if (!hadUnsend)
                {
                    hadUnpay = UnpayWeight > 0;
                    if (!hadUnpay)
                    {
                        hadUnrecieve = UnrecieveWeight > 0;
                        if (!hadUnrecieve)
                        {
                            hadOther = OtherWeight > 0;
                        }
                    }
                }
                var retstr = "";
                var desc = Environment.NewLine + "" + Environment.NewLine;
                if (hadUnpay)
                {
                    retstr += Environment.NewLine + "" + _getWeightStr(UnpayWeight) + desc + UnPayDesc;
                }
                if (hadUnsend)
                {
                    retstr += Environment.NewLine + "" + _getWeightStr(UnsendWeight) + desc + UnSendDesc;
                }
                if (hadUnrecieve)
                {
                    retstr += Environment.NewLine + "" + _getWeightStr(UnrecieveWeight) + desc + UnRecieveDesc;
                }
                if (hadOther)
                {
                    retstr += Environment.NewLine + "" + _getWeightStr(OtherWeight) + desc + OtherDesc;
                }
                return retstr;
            }

            private string _getWeightStr(double w)
            {
                // Converts grams to Kg text, e.g. 1500 gives "1.5"; an unknown (negative) weight
                // gives empty text.
                return w >= 0 ? ((w) / 1000) + "" : "";
            }
        }
        public bool IsDowning;
        public string BuyerNick;
        public List<ShowAddr> Addrs;
        public ShowData()
        {
            IsDowning = false;
            Addrs = new List<ShowAddr>();
        }
    }
}
