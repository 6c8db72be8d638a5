using EaseTalkClientServerShare.Entity;

namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    /// <summary>The names the weight download manager calls these by.</summary>
    public static partial class GoodsWeightEntity2Ex
    {
        public static bool MIOJGMDIEMHLBAHHABDFKKFACBKLICNJNJBK(GoodsWeightEntity2 a) => a.IsDown();

        public static GoodsAdvInfo JHEDEHHOFPEMPDOCHJOHKMCBHDMPBBJCHHMK(this GoodsWeightEntity2 a) => a.GetAdvInfo();
    }
}
