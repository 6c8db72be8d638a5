/*
 * Wires an embedded tree view, tvSynonym, for browsing and editing synonyms. Init gives it a
 * SynonymTreeViewController built from the seller and database account, plus a node predicate. The
 * toolbar handlers and the leaf double-click first call tvSynonym.HandleClickIfStateERROR. They
 * forward to the tree's add, edit or delete routines only when that returns true. Refresh goes to
 * CUtil instead. A bubbling routed event carrying a SynonymEntity is declared, with a helper that
 * raises it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Input;
using Newtonsoft.Json;
using ErenLib;
using EaseTalkClientServerShare.Entity;
using EaseTalk.Common;
using EaseTalk.Common.TreeviewHelper;
using ErenLib.Extensions;
namespace EaseTalk.Robot.Synonym
{
    /// <summary>
    /// SynonymViewer.xaml 的交互逻辑
    /// </summary>
    public partial class SynonymViewer : UserControl
    {
        /// <summary>
        /// Bubbling, so handlers on ancestor elements also receive it; the SynonymEntity travels as
        /// the args' NewValue.
        /// </summary>
        public static readonly RoutedEvent EvSynonomyDoubleClickedEvent =
                EventManager.RegisterRoutedEvent("EvSynonomyDoubleClicked", RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<SynonymEntity>), typeof(SynonymViewer));
       

        string _seller;
        string _dbAccount;
        public SynonymViewer()
        {
            InitializeComponent();
            
        }



        public event RoutedPropertyChangedEventHandler<SynonymEntity> EvSynonomyDoubleClicked
        {
            add { this.AddHandler(EvSynonomyDoubleClickedEvent, value); }
            remove { this.RemoveHandler(EvSynonomyDoubleClickedEvent, value); }
        }
        /// <summary>
        /// Old value is always null; the args are returned so the caller can inspect them, such as
        /// Handled, after routing finishes.
        /// </summary>
        protected RoutedPropertyChangedEventArgs<SynonymEntity> RaiseSynonymyDoubleClickedEvent(SynonymEntity newValue)
        {
            RoutedPropertyChangedEventArgs<SynonymEntity> args = new RoutedPropertyChangedEventArgs<SynonymEntity>(null, newValue);
            args.RoutedEvent = SynonymViewer.EvSynonomyDoubleClickedEvent;
            this.RaiseEvent(args);
            return args;
        }

        public void Init(string seller,string dbAccount)
        {
            _seller = seller;
            _dbAccount = dbAccount;

            tvSynonym.Init(new SynonymTreeViewController(_dbAccount,_seller),
                              (node) =>
                              {
                                  SynonymEntity entity = node as SynonymEntity;

                                  // True for nodes that are not SynonymEntity, including null, and
                                  // for synonyms whose IsMetaSynonym is false.
                                  return entity == null || !entity.IsMetaSynonym();
                              });
        }


        public void SetSearchText(string s)
        {
            // Writes straight into the tree view's search box.
            this.tvSynonym.tbxSearch.Text = s;
        }

        #region 工具栏按钮
        #region 新建知识库节点
        public void miCreateGroup_Click(object sender, RoutedEventArgs e)
        {
          
            if (this.tvSynonym.HandleClickIfStateERROR())
            {
                // Reuses the tree view's own mouse-up handler with null sender and args to start
                // adding a group node.
                this.tvSynonym.StackPanel_MouseLeftButtonUp(null, null);//需添加节点时的工作流程

            }



        }
        #endregion
        #region 新建同义词
        public void miCreateLeaf_Click(object sender, RoutedEventArgs e)
        {
           
            if (this.tvSynonym.HandleClickIfStateERROR())
            {
                // Same pattern: the tree's add-leaf handler is invoked directly with null
                // arguments.
                this.tvSynonym.btnAddLeaf_PreviewMouseLeftButtonDown(null, null);

            }
        }
        #endregion
        #region 编辑
        public void miEdit_Click(object sender, RoutedEventArgs e)
        {
           
            if (this.tvSynonym.HandleClickIfStateERROR())
            {
                // A null argument is passed to EditAsync, and its result is not awaited here.
                this.tvSynonym.EditAsync(null);

            }
        }
        #endregion
        private void miRefresh_Click(object sender, RoutedEventArgs e)
        {

            // Unlike the other buttons, refresh skips the state check and does not touch the tree
            // view directly.
            CUtil.RefreshInLooseTime();
        }
        #endregion
        private void tvSynonym_EvDoubleClickLeafNode(object sender,MouseButtonEventArgs e)
        {

            // A leaf double-click runs the same guarded edit path as the Edit button.
            if (this.tvSynonym.HandleClickIfStateERROR())
            {
                this.tvSynonym.EditAsync(null);

            }
        }
        #region 删除
        public void miDelete_Click(object sender, RoutedEventArgs e)
        {
            if (this.tvSynonym.HandleClickIfStateERROR())
            {
                // Delete runs only after the same state check passes.
                this.tvSynonym.Delete();

            }


        }
        #endregion

    }
}
