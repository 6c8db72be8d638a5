/*
 * Displays one product as a WPF user control: picture, title, SKU outer-id text, price, count on
 * sale and weight. It also wires mouse and menu actions that copy text with SetTextSafe, add the
 * product to the desk's editor, open its page and edit its stored weight. The constructor stores
 * the ChatDesk before InitUi runs, because InitUi reads the seller and nick from it. The outer-id
 * string comes from GoodsWeightManager's SKU data or falls back to the basic OuterId. When it
 * contains '#', it is split on ';' into a per-SKU delete/copy menu; otherwise a right click copies
 * it.
 */
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Misc;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using EaseTalk.Common;
using static EaseTalk.Common.QnHelper;
using EaseTalk.FenraTro.ChatDeskNs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace EaseTalk.AssistWindow.Widget.Right.Goods
{
    /// <summary>
    /// 单个宝贝展示
    /// </summary>
    public partial class CtlOneGoods : UserControl
    {
        /// <summary>
        /// Set once by InitUi; every click handler below reads it, several without a null check.
        /// </summary>
        public GoodsInfo GoodsInfo;

        private ChatDesk _desk;
        public CtlOneGoods(GoodsInfo a, ChatDesk b)
        {
            InitializeComponent();
            // Must be assigned before InitUi, which dereferences _desk for the seller, image setup
            // and weight lookup.
            _desk = b;

            InitUi(a);
        }

        private void InitUi(GoodsInfo gi)
        {
            GoodsInfo = gi;

            imgGoods.Init(gi.BasicInfo.PicUrl, gi.BasicInfo.PidStr(_desk.Seller), _desk);

            tblkTitle.Text = gi.BasicInfo.Title;
            tblkTitle.ToolTip = "";
            tblkTitle.MouseDown += tblkTitle_MouseDown;
            tblkTitle.ContextMenu = FindResource("menuTitle") as ContextMenu;

            // Never null, because GetSkuOuterIdStr falls back to an empty string, so the Contains
            // and Replace calls below are safe to make.
            string outerId = GetSkuOuterIdStr(gi);
            tblkOuterId.Text = outerId;
            ContextMenu cmDelete = NewDeleteMenu(outerId);
            tblkOuterId.ToolTip = outerId.Contains(":") ? "more&delete" + outerId.Replace("#", "\n") : "single#SKUCode，右击删除";
            // A menu exists only when the outer id contains '#'; otherwise the plain text gets a
            // right-click copy handler instead.
            if (cmDelete != null)
            {
                tblkOuterId.ContextMenu = cmDelete;
                grdRight.ContextMenu = cmDelete;
            }
            else
            {
                // Runs only in the no-menu branch, so multi-SKU strings keep their full text.
                AdjustOuterIdIfNeed(tblkOuterId);
                tblkOuterId.MouseDown += grdRight_MouseDown;
                grdRight.MouseDown += grdRight_MouseDown;
            }

            tblkPrice.Text = gi.BasicInfo.PriceStrWithInitial;

            tblkNum.Text = gi.BasicInfo.OnSailCount.ToString() + "件可售";

            SetWeight(gi.AdvanceInfo == null ? "获取中" : GoodsWeightManager.GetWeightKgStr(_desk.Seller, gi.BasicInfo.NumIid));
        }

        private void AdjustOuterIdIfNeed(TextBlock tblkOuterId)
        {
            try
            {
                string oldTxt = tblkOuterId.Text;
                int idx = oldTxt.IndexOf(':');
                // idx > 0 leaves text starting with ':' unchanged; "ABC:1.2kg" becomes "ABC".
                if (idx > 0)
                {
                    tblkOuterId.Text = oldTxt.Substring(0, idx);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "OuterIdProcess", "outerId的展示兼容旧格式");
            }
        }

        private ContextMenu NewDeleteMenu(string a)
        {
            ContextMenu cmDelete = null;
            // Example: "A#1kg;B#2kg" yields one delete item per part, whose Tags are "A#1" and
            // "B#2" after the "kg" cut, plus two whole-string items.
            if (a.Contains("#"))
            {
                string[] aa = a.Split(';');
                if (!aa.xIsNullOrEmpty())
                {
                    cmDelete = new ContextMenu();
                    foreach (var item in aa)
                    {
                        MenuItem miDelete = NewMenuItem(item);
                        cmDelete.Items.Add(miDelete);
                    }
                }

                // Both trailing items show the whole string with '#' turned into line breaks; the
                // delete item's Tag is cut at "kg" per line, while the copy item's Tag keeps the
                // raw text.
                cmDelete.Items.Add(NewMenuItem(a.Replace("#", "\n"), "单品删除：", false));

                cmDelete.Items.Add(NewMenuItem(a.Replace("#", "\n"), "单品复制", true));
            }

            return cmDelete;
        }

        /// <summary>
        /// The Tag, not the header, is what menuTitle_Click copies; with header null, the header
        /// becomes the delete label plus the text.
        /// </summary>
        private MenuItem NewMenuItem(string a, string header = null, bool copyRaw = false)
        {
            MenuItem mi = new MenuItem();
            mi.Header = header ?? "删除：" + a;
            mi.Tag = copyRaw ? a : GetWeightKgStrFrom(a);
            mi.Click += menuTitle_Click;
            return mi;
        }

        private string GetWeightKgStrFrom(string qnSkuStrWithWeight)
        {
            // Empty lines are dropped; each remaining line is cut before its first "kg", and empty
            // results are skipped before the rest are joined with "\n". Example: "A#1kg\nB#2kg"
            // gives "A#1\nB#2".
            string[] strArr = qnSkuStrWithWeight.xSplitByLine(StringSplitOptions.RemoveEmptyEntries);

            List<string> onlyQnSkuStrList = new List<string>();

            foreach (var item in strArr)
            {
                string onlyQnSkuStr = GetOnlyQnSkuStrFrom(item);
                if (!string.IsNullOrEmpty(onlyQnSkuStr))
                {
                    onlyQnSkuStrList.Add(onlyQnSkuStr);
                }
            }

            string re = onlyQnSkuStrList.xToString("\n");
            return re;
        }

        // 去掉末尾的重量部分
        private string GetOnlyQnSkuStrFrom(string a)
        {
            string b = a;
            int idx = a.IndexOf("kg");
            // idx > 0 keeps a line that starts with "kg" whole; a line without "kg" is returned
            // unchanged.
            if (idx > 0)
            {
                b = a.Substring(0, idx);
            }            

            return b;
        }

        /// <summary>
        /// Shared handler for every menu item built by NewMenuItem; it copies the item's string Tag
        /// and ignores items without one.
        /// </summary>
        private void menuTitle_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            string name = mi?.Tag as string;
            if (name != null)
            {
                name.SetTextSafe(false, 2, false, true);
            }
        }

        private string GetSkuOuterIdStr(GoodsInfo a)
        {
            // Looked up by SellerMainNick, while the weight calls use Seller; an empty SKU result
            // falls back to the basic OuterId.
            var skuAdvInfo = GoodsWeightManager.GetSkuAdvInfo(_desk.SellerMainNick, a.BasicInfo.NumIid);
            string outerId = skuAdvInfo?.SkuOuterIds;

            if (string.IsNullOrEmpty(outerId))
                outerId = a.BasicInfo.OuterId;
            return outerId ?? "";
        }

        private void SetWeight(string str)
        {
            runWeight.Text = str;
        }

        private void lkWeight_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink hlk = sender as Hyperlink;
            if (hlk != null)
            {
                // The validator returns an error message to keep the dialog open, or null to
                // accept; it rejects non-numeric and negative input.
                if (Auth.HasPermission(_desk.Seller, true))
                {
                    string oldStr = GoodsWeightManager.GetWeightKg(_desk.Seller, GoodsInfo.BasicInfo.NumIid).ToString();
                    string newStr = MsgBox.Confirm("请输入新的商品重量（单位：千克）", "重量设定", oldStr, null, (txt) =>
                    {
                        try
                        {
                            var d = Convert.ToDouble(txt);
                            if (d < 0)
                                return "重量小于0了";
                        }
                        catch (Exception)
                        {
                            return "无法识别的重量";
                        }
                        return null;
                    });
                    if (newStr != null)
                    {
                        // Compares strings, so "0.50" against an old "0.5" still counts as a
                        // change and rewrites the same weight.
                        if (newStr != oldStr)
                        {
                            // -1 marks a failed parse, so only values of zero or more are stored
                            // and shown.
                            double newD = ConvertEx.ToDoubleSafe(newStr, -1d);
                            if (newD >= 0)
                            {
                                GoodsWeightManager.SetWeightKg(_desk.Seller, GoodsInfo.BasicInfo.NumIid, newD);
                                SetWeight(GoodsWeightManager.GetWeightKgStr(newD));
                            }
                        }
                    }
                }
            }
        }

        private void grdRight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A right click copies the outer id; other buttons do nothing.
            if (e.ChangedButton == MouseButton.Right)
            {
                CopyOuterIdToClip();
            }
        }

        private void CopyOuterIdToClip()
        {
            (tblkOuterId.Text?.Replace("#", "\n") ?? "").SetTextSafe();
        }

        private void tblkTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left double click acts; the Params setting decides between navigating to an
            // existing product entry and inserting a new one in the editor.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                if (Params.Goods.IsStackContentInQnEditor)
                    _desk.Editor.NavToPrevQnGoods(GoodsInfo.BasicInfo.PidStr(_desk.Seller));
                else
                    _desk.Editor.InsertNewQnGoods(GoodsInfo.BasicInfo.PidStr(_desk.Seller));
            }
        }

        private void menuOpenWeb_Click(object sender, RoutedEventArgs e)
        {
            string url = GoodsInfo.BasicInfo.GoodsUrl;
            _desk.OpenUrl(url);
        }

        private void menuItemPareidolia_Click(object sender, RoutedEventArgs e)
        {
            // Copies the product's PidStr for the desk's seller.
            GoodsInfo.BasicInfo.PidStr(_desk.Seller).SetTextSafe();
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Mi_OpenPic_Click(object sender, RoutedEventArgs e)
        {
            // Passes the same PidStr to Util.Nav.
            Util.Nav(GoodsInfo.BasicInfo.PidStr(_desk.Seller));
        }

        private void Mi_CopyOneGoodsInfo_Click(object sender, RoutedEventArgs e)
        {
            string sb = "";
            if (GoodsInfo?.BasicInfo != null)
            {
                // Builds one "NumIid,title" line; a missing BasicInfo copies an empty string.
                sb = string.Format("{0},{1}", GoodsInfo.BasicInfo.NumIid.ToString(), SafeCsv(GoodsInfo.BasicInfo.Title));
            }
            sb.SetTextSafe();
        }

        private string SafeCsv(string a)
        {
            // Swaps ASCII commas and parentheses for full-width forms so a title cannot add fields
            // to the comma-separated line.
            return a?.Replace(',', '，').Replace('(', '（').Replace(')', '）');
        }

        private void Mi_CopySameGoodsInfo_Click(object sender, RoutedEventArgs e)
        {
            var goodsIdTitleDic = BasicGoodsInfoManager.GetGoodsIdTitleDic(GoodsInfo.BasicInfo.NumIid, _desk.Seller);
            StringBuilder sb = new StringBuilder();
            foreach (var item in goodsIdTitleDic.xSafeForEach())
            {
                sb.AppendLine(string.Format("{0},{1}", item.Key, SafeCsv(item.Value)));
            }
            string re = sb.ToString();
            // An empty result means no id/title pairs were found, so a prompt to fetch SKU
            // information first is copied instead.
            if (string.IsNullOrEmpty(re))
            {
                re = "必须先获取SKU信息";
            }
            re.SetTextSafe();
        }

        private void tblkImportant_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (GoodsInfo?.BasicInfo != null)
            {
                // Toggles the importance mark for this product's NumIid.
                GoodsImportanceHelper.MarkOrUnMarkNumIid(GoodsInfo.BasicInfo.NumIid);
            }
        }

        private void Mi_CopyTitle_Click(object sender, RoutedEventArgs e)
        {
            GoodsInfo.BasicInfo.Title.SetTextSafe();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Copies the same text as a right click on the outer id.
            CopyOuterIdToClip();
        }
    }
}
