/*
 * Event data that pairs a list of GoodsInfoBasic with an IsBySearchGoods flag, both public fields
 * with no checks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using ErenLib.Extensions;

namespace EaseTalk.AssistWindow.Widget.Right.Goods
{
    public class GoodsListChangedEventArgs : EventArgs
    {
        public List<GoodsInfoBasic> GoodsList;
        public bool IsBySearchGoods;
    }
}
