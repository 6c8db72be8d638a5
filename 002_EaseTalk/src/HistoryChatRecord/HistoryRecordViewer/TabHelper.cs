/*
 * Serves as the base for the history viewer's tab helpers. Each helper is tied to a
 * WndHistoryRecordViewer and runs its InitAction when that window raises Loaded.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace EaseTalk.HistoryChatRecord.HistoryRecordViewer
{
    abstract class TabHelper
    {
        //-------------------------//
        protected WndHistoryRecordViewer _wnd;
        protected const string StrAll = "全部";
        //-------------------------//
        //-------------------------//
        public TabHelper(WndHistoryRecordViewer wnd)
        {
            Debug.Assert(null != wnd);
            _wnd = wnd;
            _wnd.Loaded += new RoutedEventHandler(wnd_Loaded);
        }
        //-------------------------//
        private void wnd_Loaded(object sender, RoutedEventArgs e) => InitAction();
        //-------------------------//
        public abstract void InitAction();
        //-------------------------//
        protected void InitComboSeller(ComboBox cb)
        {
            // The combo gets the StrAll entry at index 0 and a Separator at index 1, followed by
            // the seller names in the set's enumeration order. Index 0 is selected by default.
            HashSet<string> names = ChatRecordManager.GetSellers();
            cb.Items.Clear();
            cb.Items.Add(StrAll);
            cb.Items.Add(new Separator());
            foreach (string name in names)
            {
                cb.Items.Add(name);
            }
            cb.SelectedIndex = 0;
        }
        //-------------------------//
    }
}
