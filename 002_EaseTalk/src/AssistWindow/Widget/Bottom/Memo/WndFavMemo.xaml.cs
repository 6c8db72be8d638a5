/*
 * Window that lists a seller's favourite memos in a grid and lets the user add, edit and delete
 * them. Every change reads the whole list from TradeMemoHelper under the seller's database
 * account, edits it in memory, writes it all back and rebinds the grid. MyShow opens it through
 * ShowSameNickOneInstance keyed by seller, and Seller must be set before Loaded because DbAccount
 * is derived from it.
 */
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Common.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;

namespace EaseTalk.AssistWindow.Widget.Bottom.Memo
{
    public partial class WndFavMemo : EtWindow
    {
        private string DbAccount => AccountHelper.GetDbAccount(Seller);
        public WndFavMemo() {
            InitializeComponent();
            // The designer never subscribes, so design view does not read stored memos.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) {
                this.Loaded += WndFavMemo_Loaded;
            }
        }
        private void WndFavMemo_Loaded(object sender, RoutedEventArgs e) {
            // Unhooked first so the grid is filled once even if Loaded fires again.
            this.Loaded -= WndFavMemo_Loaded;
            RefreshDg();
        }
        internal static void MyShow(string seller) {
            ShowSameNickOneInstance<WndFavMemo>(seller, () => new WndFavMemo {
                Seller = seller
            });
        }
        private List<string> GetList() => TradeMemoHelper.GetFavMemos(DbAccount);
        private void SetList(List<string> list) => TradeMemoHelper.SetFavMemos(list, DbAccount);
        private void RefreshDg() => dgMain.ItemsSource = GetList().Select(x => new RowData(x));
        private void btnAdd_Click(object sender, RoutedEventArgs e) {
            string msg = MsgBox.Confirm("请输入备注的内容", "添加常用备注", null, null, null);
            if (!string.IsNullOrEmpty(msg)) {
                List<string> list = GetList();
                // Duplicates are dropped silently: adding "a" when "a" is already listed writes
                // nothing.
                if (!list.Contains(msg)) {
                    list.Add(msg);
                    SetList(list);
                    RefreshDg();
                }
            }
        }
        private void ModifyMemo(string originMemo) {
            if (string.IsNullOrWhiteSpace(originMemo)) return;
            string modifyMemoValue = MsgBox.Confirm("修改备注内容", "添加常用备注", originMemo, null, null);
            // Null means the dialog was cancelled; a blank or whitespace-only answer deletes the
            // memo instead.
            if (modifyMemoValue == null) {
                return;
            }
            if (modifyMemoValue.Trim() == "") {
                DeleteMemo(originMemo);
                return;
            }
            // Remove-then-add moves the edited memo to the end; if the new text already exists,
            // the original is only removed, merging the two. An unchanged value writes nothing.
            if (modifyMemoValue != originMemo) {
                List<string> list = GetList();
                list.Remove(originMemo);
                if (!list.Contains(modifyMemoValue)) {
                    list.Add(modifyMemoValue);
                }
                SetList(list);
                RefreshDg();
                return;
            }
        }
        private void DeleteMemo(string remark) {
            List<string> list = GetList();
            if (list.Contains(remark)) {
                list.Remove(remark);
                SetList(list);
                RefreshDg();
            }
        }
        private void btnClose_Click(object sender, RoutedEventArgs e) => Close();
        private void dgMain_Click(object sender, RoutedEventArgs e) {
            RowData selectedData = (RowData)dgMain.SelectedItem;
            // The hyperlink's URI text picks the action; RowData exposes "Edit" and "Delete" for
            // this, and any other text throws.
            if (selectedData!=null && e.OriginalSource is Hyperlink h) {
                string tag = h.NavigateUri.OriginalString;
                if (tag == "Edit") ModifyMemo(selectedData.FavMemo);
                else if (tag == "Delete") {
                    // Deletion needs both the seller's tip acceptance and a yes to the
                    // confirmation.
                    if (QnHelper.Auth.EnsureAcceptTips(Seller, true) 
                        && MsgBox.YesNo("确定要删除该常用备注吗？", "删除常用备注", "此操作不会影响已发送的备注信息。", this) ) {
                        DeleteMemo(selectedData.FavMemo);
                    }
                }
                else throw new Exception();
            }
        }
        private class RowData {
            public string FavMemo { get; private set; }
            public string Delete => "Delete";
            public string Edit => "Edit";
            public RowData(string v) {
                FavMemo = v;
            }
        }
    }
}
