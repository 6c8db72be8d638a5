/*
 * Holds, for one receiver address, the weight, count and description of goods in four order states
 * (unpaid, unsent, unreceived, other), along with the address text and its area. The area id is
 * resolved through AreaMgr.GetAreaCode. The constructor fills the address side and zeroes the
 * totals, which are public fields. IsEqual and CalcWeight read the weights, and CalcWeight treats
 * -1 as an unknown weight.
 */
using EaseTalk.AssistWindow.Widget.Right.Order.Data;

namespace EaseTalk.AssistWindow.Widget.Right.Logis.Data
{
    class GoodsWeightAtAddress
    {
        public string RecieveAddr;
        public Area3Level RecieveArea;
        public long RecieveAreaId;
        public double UnPayWeight, UnSendWeight, UnRecieveWeight, OtherWeight;
        public int UnPayCount, UnSendCount, UnRecieveCount, OtherCount;
        public string UnPayDesc, UnSendDesc, UnRecieveDesc, OtherDesc;
        /// <summary>
        /// Address text used when there is no receiver.
        /// </summary>
        public const string NoAddr = "没有（可能还没下单）";

        /// <summary>
        /// With no receiver the area id is 0; otherwise it comes from AreaMgr.GetAreaCode and is -1
        /// when the state/city/district triple is not in its table.
        /// </summary>
        public GoodsWeightAtAddress(TopReciever topReciever)
        {
            RecieveAddr = "";
            RecieveArea = null;
            RecieveAreaId = -1;
            UnPayWeight = UnSendWeight = UnRecieveWeight = OtherWeight = 0;
            UnPayCount = UnSendCount = UnRecieveCount = OtherCount = 0;
            UnPayDesc = UnSendDesc = UnRecieveDesc = OtherDesc = "";

            if (topReciever == null)
            {
                RecieveAddr = NoAddr;
                RecieveArea = new Area3Level("", "", "");
                RecieveAreaId = 0;
            }
            else
            {
                RecieveAddr = topReciever.GetFullAddress();
                RecieveArea = new Area3Level(topReciever.State, topReciever.City, topReciever.District);
                RecieveAreaId = AreaMgr.GetAreaCode(topReciever.State, topReciever.City, topReciever.District);
            }
        }
        /// <summary>
        /// Compares only the four weights and the area id; address text, counts and descriptions
        /// are ignored. addressInfo must not be null.
        /// </summary>
        internal bool IsEqual(GoodsWeightAtAddress addressInfo)
        {
            if (UnPayWeight != addressInfo.UnPayWeight) return false;
            if (UnSendWeight != addressInfo.UnSendWeight) return false;
            if (UnRecieveWeight != addressInfo.UnRecieveWeight) return false;
            if (OtherWeight != addressInfo.OtherWeight) return false;
            if (RecieveAreaId != addressInfo.RecieveAreaId) return false;
            return true;
        }
        /// <summary>
        /// Sums the selected weights, but if any selected weight is -1 the whole result is -1. E.g.
        /// UnPayWeight 1.5 and UnSendWeight -1 give 1.5 for (true,false,false,false) but -1 for
        /// (true,true,false,false).
        /// </summary>
        internal double CalcWeight(bool unpay, bool unsend, bool unconfirm, bool other)
        {
            double ret = 0;
            if (unpay)
                if (UnPayWeight != -1) ret += UnPayWeight; else return -1;
            if (unsend)
                if (UnSendWeight != -1) ret += UnSendWeight; else return -1;
            if (unconfirm)
                if (UnRecieveWeight != -1) ret += UnRecieveWeight; else return -1;
            if (other)
                if (OtherWeight != -1) ret += OtherWeight; else return -1;

            return ret;
        }
    }

}
