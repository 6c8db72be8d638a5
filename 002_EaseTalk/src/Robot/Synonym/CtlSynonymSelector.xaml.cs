/*
 * Wraps a synonym tree view and turns a double click, or the test menu item, on the selected node
 * into a bubbling routed event that carries that node's SynonymEntity. Init must be given the
 * seller and database account. These build the tree's controller and a filter that hides meta
 * synonyms. SetSearchKeyWord writes straight into the inner tree's search box.
 */
using System.Windows;
using System.Windows.Media.TextFormatting;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Input;

using System.Timers;

using ErenLib;
using ErenLib.Extensions;

using EaseTalk.Common;
using EaseTalk.Common.TreeviewHelper;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.Robot.Synonym
{
    /// <summary>
    /// CtlSynonymSelector.xaml 的交互逻辑
    /// </summary>
    public partial class CtlSynonymSelector : UserControl
    {
        public CtlSynonymSelector()
        {
            InitializeComponent();
            // This is a preview (tunneling) handler on the inner tree, so it runs before the tree
            // items themselves see the double click.
            this.tvSynonym.tvMain.PreviewMouseDoubleClick += new MouseButtonEventHandler(this.tvMain_PreviewMouseDoubleClick);
        }

        private void tvMain_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SynonomyDoubleClick();
            // Marking the event handled stops the tree and its items from processing the same
            // double click further.
            e.Handled = true;
        }

        /// <summary>
        /// The event bubbles up from this control, so any ancestor element can listen for it
        /// without a direct reference.
        /// </summary>
        public static readonly RoutedEvent EvSynonomyDoubleClickedEvent
= EventManager.RegisterRoutedEvent(
    "EvSynonomyDoubleClicked",
    RoutingStrategy.Bubble,
    typeof(RoutedPropertyChangedEventHandler<SynonymEntity>), 
    typeof(CtlSynonymSelector));

        public event RoutedPropertyChangedEventHandler<SynonymEntity> EvSynonomyDoubleClicked
        {
            add { this.AddHandler(EvSynonomyDoubleClickedEvent, value); }
            remove { this.RemoveHandler(EvSynonomyDoubleClickedEvent, value); }
        }
        protected void SynonomyDoubleClick()
        {
            // Nothing is raised when no item is selected or when the selection is not a
            // TreeViewItem.
            var treeViewItem = tvSynonym.tvMain.SelectedItem as TreeViewItem;
            if (treeViewItem != null)
            {
                var treeViewItemData = tvSynonym.GetBoundDataCtx(treeViewItem);
                // If the bound data is not a SynonymEntity, the cast yields null and the event is
                // still raised with a null NewValue.
                var synonomy = treeViewItemData as SynonymEntity;                    

                // OldValue is always null; only NewValue carries the chosen synonym.
                RoutedPropertyChangedEventArgs<SynonymEntity> args = new RoutedPropertyChangedEventArgs<SynonymEntity>(null, synonomy);
                args.RoutedEvent = CtlSynonymSelector.EvSynonomyDoubleClickedEvent;
                this.RaiseEvent(args);
            }
        }
        string _seller;
        string _dbAccount;
        public void Init(string seller, string dbAccount)
        {
            _seller = seller;
            _dbAccount = dbAccount;

            this.tvSynonym.Init(new SynonymTreeViewController(_dbAccount, _seller), 
                x =>{ 
                    var item = x as SynonymEntity;
                    // The filter keeps nodes that are not synonyms, and synonyms that are not meta
                    // synonyms.
                    return item == null || !item.IsMetaSynonym();
                } ,
                null, false);            
        }

        void menuItemTest_Click(object sender, RoutedEventArgs e)
        {
            // This goes through the same path as a double click on the tree.
            SynonomyDoubleClick();
        }

        void menuItemRBCallMe_Click(object sender, RoutedEventArgs e)
        {
            CUtil.Run_OpenRBCallMe();
        }

        public void SetSearchKeyWord(string keyWord)
        {
            tvSynonym.tbxSearch.Text = keyWord;
        }
    }
}
