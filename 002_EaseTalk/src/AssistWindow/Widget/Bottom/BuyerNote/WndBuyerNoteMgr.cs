using System.Windows;
using System.Windows.Controls;
using EaseTalk.Common;
using EaseTalk.Common.Windows;
using EaseTalkClientServerShare.Entity.BuyerNote;

namespace EaseTalk.AssistWindow.Widget.Bottom.BuyerNote
{
    /// <summary>
    /// The shop's favourite buyer notes (the note box's menu offers them): add one, or delete the
    /// selected one.
    /// </summary>
    public class WndBuyerNoteMgr : EtWindow
    {
        private readonly ListBox _lbxNotes = new ListBox { Height = 200, DisplayMemberPath = nameof(FavoriteNoteEntity.Note) };
        private readonly TextBox _tboxNew = new TextBox { Margin = new Thickness(0, 6, 0, 6) };

        private WndBuyerNoteMgr()
        {
            Title = "管理备注收藏";
            Width = 380;
            SizeToContent = SizeToContent.Height;
            var btnAdd = new Button { Content = "添加", MinWidth = 70, Margin = new Thickness(0, 0, 8, 0) };
            btnAdd.Click += (s, e) => AddNote();
            var btnDelete = new Button { Content = "删除", MinWidth = 70, Margin = new Thickness(0, 0, 8, 0) };
            btnDelete.Click += (s, e) => DeleteNote();
            var btnClose = new Button { Content = "关闭", MinWidth = 70, IsCancel = true };
            btnClose.Click += (s, e) => Close();
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(btnAdd);
            buttons.Children.Add(btnDelete);
            buttons.Children.Add(btnClose);
            var panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(_lbxNotes);
            panel.Children.Add(_tboxNew);
            panel.Children.Add(buttons);
            Content = panel;
            Loaded += (s, e) => RefreshList();
        }

        private string DbAccount => BuyerNoteHelper.GetAccount(Seller);

        public static void MyShow(string seller)
        {
            ShowSameNickOneInstance(seller, () => new WndBuyerNoteMgr { Seller = seller });
        }

        private void RefreshList()
        {
            _lbxNotes.ItemsSource = BuyerNoteHelper.GetFavorite(DbAccount);
        }

        private void AddNote()
        {
            var note = _tboxNew.Text.Trim();
            if (note == "") return;
            var entity = EntityHelper.Create<FavoriteNoteEntity>(DbAccount);
            entity.Note = note;
            entity.Creator = Seller;
            DbHelper.SaveEntity(entity);
            _tboxNew.Text = "";
            RefreshList();
        }

        /// <summary>BuyerNoteHelper.Favorite takes the note out of the favourites (it is kept, marked deleted).</summary>
        private void DeleteNote()
        {
            if (_lbxNotes.SelectedItem is FavoriteNoteEntity entity)
            {
                BuyerNoteHelper.Favorite(entity);
                RefreshList();
            }
        }
    }
}
