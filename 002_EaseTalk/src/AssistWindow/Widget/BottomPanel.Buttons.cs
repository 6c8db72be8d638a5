using EaseTalk.AssistWindow.Widget.Bottom;

namespace EaseTalk.AssistWindow.Widget
{
    public partial class BottomPanel
    {
        /// <summary>查单: opens the buyer's order list of the shop.</summary>
        internal CtlChaDan ctlChaDan = new CtlChaDan();

        /// <summary>查件: puts the buyer's parcel tracking into the input box.</summary>
        internal CtlChaJian ctlChaJian = new CtlChaJian();

        /// <summary>核对: puts the buyer's address and order details to check into the input box.</summary>
        internal CtlHeDui ctlHeDui = new CtlHeDui();

        /// <summary>搜索宝贝: searches the shop's goods by the input box's text.</summary>
        internal CtlSearchGoods xbtnSearchGoods = new CtlSearchGoods();
    }
}
