using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.AssistWindow.Widget.Right.Goods
{
    /// <summary>
    /// 搜索框 of the goods tab: keywords (BasicGoodsInfoManager.UseGoodsInfoByKeyword: title words,
    /// ids, "=N &gt;N &lt;N" sold quantity) searched in the shop's goods or in its goods knowledge.
    /// Goods results go to onGoods, knowledge results to onKnowledge; Enter searches goods.
    /// </summary>
    public partial class CtlSearch
    {
        private readonly TextBox _tboxKeyword = new TextBox { VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(2) };
        private readonly Button _btnGoods = new Button { Content = "搜商品", Margin = new Thickness(2), Padding = new Thickness(6, 0, 6, 0) };
        private readonly Button _btnKnowledge = new Button { Content = "搜知识", Margin = new Thickness(2), Padding = new Thickness(6, 0, 6, 0) };

        private ChatDesk _desk;
        private Action<List<GoodsInfoBasic>> _onGoods;
        private Action<List<GoodsKnowledgeEntity>> _onKnowledge;
        private Grid _loading;
        private bool _lastWasKnowledge;
        private string _pendingKeyword;

        public CtlSearch()
        {
            var dock = new DockPanel();
            DockPanel.SetDock(_btnKnowledge, Dock.Right);
            DockPanel.SetDock(_btnGoods, Dock.Right);
            dock.Children.Add(_btnKnowledge);
            dock.Children.Add(_btnGoods);
            dock.Children.Add(_tboxKeyword);
            Content = dock;
        }

        public void Init(ChatDesk desk, Action<List<GoodsInfoBasic>> onGoods, Action<List<GoodsKnowledgeEntity>> onKnowledge, Grid loading)
        {
            _desk = desk;
            _onGoods = onGoods;
            _onKnowledge = onKnowledge;
            _loading = loading;
        }

        /// <summary>Wires the box and shows the goods of a search asked before (all goods when none).</summary>
        public void InitUI()
        {
            _btnGoods.Click += (s, e) => SearchGoods(_tboxKeyword.Text);
            _btnKnowledge.Click += (s, e) => SearchKnowledge(_tboxKeyword.Text);
            _tboxKeyword.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter) SearchGoods(_tboxKeyword.Text);
            };
            SearchGoods(_pendingKeyword ?? "");
        }

        /// <summary>Shows the keyword in the box and searches the shop's goods for it (before Init: kept for InitUI).</summary>
        public void SearchGoods(string keyword)
        {
            if (_desk == null)
            {
                _pendingKeyword = keyword;
                return;
            }
            _lastWasKnowledge = false;
            _tboxKeyword.Text = keyword ?? "";
            _btnGoods.IsEnabled = false;
            BasicGoodsInfoManager.UseGoodsInfoByKeyword(_desk.SellerMainNick, keyword, null, goods =>
            {
                _onGoods?.Invoke(goods);
                SearchGoodsOver();
            }, _loading);
        }

        /// <summary>Searches the shop's goods knowledge (every word in the title or content).</summary>
        public void SearchKnowledge(string keyword)
        {
            _lastWasKnowledge = true;
            _tboxKeyword.Text = keyword ?? "";
            _onKnowledge?.Invoke(GoodsKnowledgeManager.SearchGoodsKnowledgeEntity(_desk.Seller, keyword?.Trim(), null));
        }

        /// <summary>Runs the last search again (after the goods or the knowledge changed).</summary>
        public void SearchAgain()
        {
            if (_lastWasKnowledge) SearchKnowledge(_tboxKeyword.Text);
            else SearchGoods(_tboxKeyword.Text);
        }

        /// <summary>A goods search is over: the box takes searches again.</summary>
        public void SearchGoodsOver()
        {
            _btnGoods.IsEnabled = true;
        }
    }
}
