/*
 * Carries the GoodsInfo chosen in the goods list, or null when nothing is selected.
 */
using System;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;

namespace EaseTalk.AssistWindow.Widget.Right.Goods
{
	public class GoodsSelectedEventArgs : EventArgs
	{
		/// <summary>
		/// 选择的商品
		/// </summary>
		public GoodsInfo SelectedGoods;
	}
}
