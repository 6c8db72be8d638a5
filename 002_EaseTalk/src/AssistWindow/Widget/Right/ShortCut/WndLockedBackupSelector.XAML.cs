/*
 * Lets the user pick one backup entry and reports it through a callback. The window keeps its own
 * copies of a full list and a list without repetitions, and the checkbox switches the list box
 * between them. The select button stores the highlighted item and the escape button stores null;
 * the action built in the static MyShow hands that value to the callback.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace EaseTalk.AssistWindow.Widget.Right.ShortCut
{
    public partial class WndLockedBackupSelector
    {
        /// <summary>
        /// Copies are taken in the constructor, so later changes to the caller's lists do not alter
        /// what the checkbox toggles between.
        /// </summary>
        private List<string> _fullList;
        private List<string> _noRepetitionList;
        private string SelectString = null;

        public WndLockedBackupSelector(List<string> fullList, List<string> noRepetitionList)
        {
            InitializeComponent();

            _fullList = new List<string>(fullList);
            _noRepetitionList = new List<string>(noRepetitionList);

            // Starts with the full list.
            RefreshListbox(fullList);
        }

        private void RefreshListbox(List<string> strList)
        {
            // Clearing first keeps a list switch from appending to the previous entries.
            lstBackup.Items.Clear();
            foreach (var backupString in strList)
            {
                lstBackup.Items.Add(backupString);
            }
        }

        internal static void MyShow(List<String> fullList, List<string> noRepetitionList, Window ownnerWnd, Action<string> callback)
        {
            var wnd = new WndLockedBackupSelector(fullList, noRepetitionList);
            // The action reads wnd.SelectString only when it runs, so it passes whatever value the
            // closing button left, or null if neither button set one.
            wnd.MyShow(null, ownnerWnd, new Action(() => { callback(wnd.SelectString); }), false);
        }

        #region 消息响应
        private void btnEscape_Click(object sender, RoutedEventArgs e)
        {
            SelectString = null;
            Close();
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItem is null when nothing is highlighted, so the callback then gets null
            // just as on escape.
            SelectString = lstBackup.SelectedItem as string;
            Close();
        }
        
        private void cbNoRepe_Click(object sender, RoutedEventArgs e)
        {
            var value = cbNoRepe.IsChecked;

            // A null IsChecked counts as unchecked and shows the full list.
            if ((value.HasValue && value.Value == true))
            {
                RefreshListbox(_noRepetitionList);
            }
            else
            {
                RefreshListbox(_fullList);
            }
        }
        #endregion
    }
}
