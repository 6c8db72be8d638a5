using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EaseTalkClientServerShare.Entity;
using ErenLib;

namespace EaseTalk.Common.TreeviewHelper
{
    /// <summary>
    /// A catalog tree of one kind of entity (rules, synonyms, shortcuts), read from the database
    /// through its TreeViewController: a search box and the new-catalog / new-leaf buttons above the
    /// tree. Catalog and leaf items carry the entity's EntityId in Tag; a hint item (nothing found)
    /// or an error item (the tree failed to load) carry none.
    /// </summary>
    public class CtlTreeView : UserControl
    {
        public readonly TreeView tvMain = new TreeView();
        public readonly TextBox tbxSearch = new TextBox { MinWidth = 120, Margin = new Thickness(2) };
        private readonly StackPanel _toolbar = new StackPanel { Orientation = Orientation.Horizontal };

        /// <summary>A leaf item was double-clicked.</summary>
        public event MouseButtonEventHandler EvDoubleClickLeafNode;

        private TreeViewController _controller;
        private Func<EaseTalkTreeNode, bool> _filter;
        private Action<TreeViewItem, EaseTalkTreeNode> _fillNode;
        private bool _isExpandAll;
        private Action<EaseTalkTreeNode> _onAdded;
        private Action<EaseTalkTreeNode> _onEdited;
        private Func<bool> _canEdit;
        private readonly Dictionary<TreeViewItem, EaseTalkTreeNode> _nodes = new Dictionary<TreeViewItem, EaseTalkTreeNode>();
        private readonly HashSet<TreeViewItem> _hintItems = new HashSet<TreeViewItem>();
        private TreeViewItem _errorItem;

        public CtlTreeView()
        {
            var btnCatalog = new Button { Content = "新建目录", Margin = new Thickness(2), Padding = new Thickness(4, 0, 4, 0) };
            btnCatalog.Click += (s, e) => StackPanel_MouseLeftButtonUp(null, null);
            var btnLeaf = new Button { Content = "新建", Margin = new Thickness(2), Padding = new Thickness(4, 0, 4, 0) };
            btnLeaf.Click += (s, e) => btnAddLeaf_PreviewMouseLeftButtonDown(null, null);
            _toolbar.Children.Add(new TextBlock { Text = "搜索:", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2) });
            _toolbar.Children.Add(tbxSearch);
            _toolbar.Children.Add(btnCatalog);
            _toolbar.Children.Add(btnLeaf);
            var panel = new DockPanel();
            DockPanel.SetDock(_toolbar, Dock.Top);
            panel.Children.Add(_toolbar);
            panel.Children.Add(tvMain);
            Content = panel;
            tbxSearch.TextChanged += (s, e) => LoadTree();
            tvMain.MouseDoubleClick += (s, e) =>
            {
                if (tvMain.SelectedItem is TreeViewItem tvi && IsLeafNode(tvi)) EvDoubleClickLeafNode?.Invoke(this, e);
            };
            tvMain.KeyDown += (s, e) =>
            {
                if (e.Key == Key.V && Keyboard.Modifiers == ModifierKeys.Control) Paste();
            };
        }

        /// <summary>
        /// Shows the tree of the controller. filter leaves out the nodes it answers false for;
        /// fillNode adds children of its own to each node's item; isShowToolbar shows the search box
        /// and the new buttons; onAdded / onEdited hear of each node saved; canEdit, when given,
        /// is asked before each change.
        /// </summary>
        public void Init(TreeViewController controller, Func<EaseTalkTreeNode, bool> filter = null, Action<TreeViewItem, EaseTalkTreeNode> fillNode = null,
            bool isShowToolbar = true, bool isExpandAll = false, Action<EaseTalkTreeNode> onAdded = null, Action<EaseTalkTreeNode> onEdited = null, Func<bool> canEdit = null)
        {
            _controller = controller;
            _filter = filter;
            _fillNode = fillNode;
            _isExpandAll = isExpandAll;
            _onAdded = onAdded;
            _onEdited = onEdited;
            _canEdit = canEdit;
            _toolbar.Visibility = isShowToolbar ? Visibility.Visible : Visibility.Collapsed;
            LoadTree();
        }

        #region building
        private void LoadTree()
        {
            if (_controller == null) return;
            tvMain.Items.Clear();
            _nodes.Clear();
            _hintItems.Clear();
            _errorItem = null;
            try
            {
                var root = _controller.DbAccessor.Root;
                var rootItem = CreateItem(root);
                rootItem.Header = _controller.CatalogHeader(root) ?? "根目录";
                rootItem.IsExpanded = true;
                tvMain.Items.Add(rootItem);
                var key = tbxSearch.Text.Trim();
                if (!AddChildren(rootItem, root.EntityId, key) && key.Length > 0)
                {
                    var hint = new TreeViewItem { Header = "没有找到：" + key };
                    _hintItems.Add(hint);
                    rootItem.Items.Add(hint);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                _errorItem = new TreeViewItem { Header = "读取失败：" + ex.Message };
                tvMain.Items.Add(_errorItem);
            }
        }

        /// <summary>Adds the children of the catalog that match the search key; false when none do.</summary>
        private bool AddChildren(TreeViewItem parentItem, string parentId, string key)
        {
            var any = false;
            foreach (var node in _controller.DbAccessor.ReadAllDescendantNodeFromDb(parentId))
            {
                if (_filter != null && !_filter(node)) continue;
                var item = CreateItem(node);
                if (_controller.DbAccessor.NodeIsCatalog(node))
                {
                    var catalogMatches = key.Length == 0 || (item.Header as string ?? "").Contains(key);
                    var childMatches = AddChildren(item, node.EntityId, catalogMatches ? "" : key);
                    if (!catalogMatches && !childMatches) { Forget(item); continue; }
                    item.IsExpanded = _isExpandAll || key.Length > 0;
                }
                else if (key.Length > 0 && !(item.Header as string ?? "").Contains(key) && !(item.ToolTip as string ?? "").Contains(key))
                {
                    Forget(item);
                    continue;
                }
                parentItem.Items.Add(item);
                any = true;
            }
            return any;
        }

        private TreeViewItem CreateItem(EaseTalkTreeNode node)
        {
            var item = new TreeViewItem { Tag = node.EntityId };
            SetTexts(item, node);
            _nodes[item] = node;
            _fillNode?.Invoke(item, node);
            return item;
        }

        private void SetTexts(TreeViewItem item, EaseTalkTreeNode node)
        {
            if (_controller.DbAccessor.NodeIsCatalog(node))
            {
                item.Header = _controller.CatalogHeader(node);
            }
            else
            {
                item.Header = _controller.EntityHeader(node);
                item.ToolTip = _controller.EntityTips(node);
            }
        }

        private void Forget(TreeViewItem item)
        {
            _nodes.Remove(item);
            foreach (var child in item.Items.OfType<TreeViewItem>()) Forget(child);
        }
        #endregion

        #region kinds of items
        /// <summary>The entity an item shows; null for hint, error and added items.</summary>
        public object GetBoundDataCtx(TreeViewItem item)
        {
            return item != null && _nodes.TryGetValue(item, out var node) ? node : null;
        }

        public bool IsLeafNode(TreeViewItem item)
        {
            var node = GetBoundDataCtx(item) as EaseTalkTreeNode;
            return node != null && _controller.DbAccessor.NodeIsLeaf(node);
        }

        public bool IsDirectoryNode(TreeViewItem item)
        {
            var node = GetBoundDataCtx(item) as EaseTalkTreeNode;
            return node != null && _controller.DbAccessor.NodeIsCatalog(node);
        }

        public bool IsErrorNode(TreeViewItem item) => item != null && item == _errorItem;

        public bool Is提示节点(TreeViewItem item) => item != null && _hintItems.Contains(item);

        /// <summary>True when the tree is loaded and may be worked on; otherwise says why and gives false.</summary>
        public bool HandleClickIfStateERROR()
        {
            if (_controller == null || _errorItem != null)
            {
                ShowMessage("列表没有读取成功，请刷新后再试", "提示");
                return false;
            }
            return true;
        }
        #endregion

        public void ShowMessage(string msg, string title)
        {
            MsgBox.ShowError(msg, title, Window.GetWindow(this));
        }

        private bool CanEdit() => _canEdit == null || _canEdit();

        private TreeViewItem SelectedItem => tvMain.SelectedItem as TreeViewItem;

        /// <summary>The catalog item that new nodes go under: the selected catalog, the catalog of the selected leaf, or the root.</summary>
        private TreeViewItem SelectedCatalogItem()
        {
            var item = SelectedItem;
            while (item != null && !IsDirectoryNode(item)) item = ItemsControl.ItemsControlFromItemContainer(item) as TreeViewItem;
            return item ?? tvMain.Items.OfType<TreeViewItem>().FirstOrDefault(IsDirectoryNode);
        }

        #region changes
        /// <summary>New catalog under the selected catalog.</summary>
        public void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => NewCatalog(null, null);

        /// <summary>New leaf under the selected catalog.</summary>
        public void btnAddLeaf_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) => NewRule(null, null);

        /// <summary>Makes a catalog under parentItem (null: the selected catalog) through the controller's dialog, and saves it.</summary>
        public void NewCatalog(TreeViewItem parentItem, object hint)
        {
            Add(parentItem, hint, true);
        }

        /// <summary>Makes a leaf under parentItem (null: the selected catalog) through the controller's dialog, and saves it.</summary>
        public void NewRule(TreeViewItem parentItem, object hint)
        {
            Add(parentItem, hint, false);
        }

        private void Add(TreeViewItem parentItem, object hint, bool isCatalog)
        {
            if (_controller == null || !CanEdit()) return;
            parentItem = parentItem ?? SelectedCatalogItem();
            var parent = GetBoundDataCtx(parentItem) as EaseTalkTreeNode;
            if (parent == null) return;
            Action<EaseTalkTreeNode> done = node =>
            {
                if (node == null) return;
                // A dialog may have saved the node under the catalog already (without links):
                // it is taken out first, so that it is not its own last sibling.
                _controller.DbAccessor.UpDate(node, null);
                _controller.DbAccessor.HandleNodeAppendAddRm(node, parent.EntityId);
                var item = CreateItem(node);
                parentItem.Items.Add(item);
                parentItem.IsExpanded = true;
                item.IsSelected = true;
                _onAdded?.Invoke(node);
            };
            var owner = Window.GetWindow(this);
            if (isCatalog) _controller.CreateCatalog(parent, owner, done, hint);
            else _controller.CreateEntity(parent, owner, done, hint);
        }

        /// <summary>
        /// Edits the node of the item (null: the selected one) through the controller's dialog and
        /// saves it; a node given another catalog moves there. The task ends with the saved node,
        /// or null when nothing changed.
        /// </summary>
        public Task<EaseTalkTreeNode> EditAsync(TreeViewItem item)
        {
            var tcs = new TaskCompletionSource<EaseTalkTreeNode>();
            item = item ?? SelectedItem;
            var node = GetBoundDataCtx(item) as EaseTalkTreeNode;
            if (node == null || !CanEdit())
            {
                tcs.SetResult(null);
                return tcs.Task;
            }
            var oldParentId = node.ParentId;
            Action<EaseTalkTreeNode> done = changed =>
            {
                if (changed != null)
                {
                    if (changed.ParentId != oldParentId)
                    {
                        var newParentId = changed.ParentId;
                        _controller.DbAccessor.UpDate(changed, null);
                        _controller.DbAccessor.HandleNodeAppendAddRm(changed, newParentId);
                        LoadTree();
                    }
                    else
                    {
                        _controller.DbAccessor.SaveEntitiesToSql(changed);
                        _nodes[item] = changed;
                        SetTexts(item, changed);
                    }
                    _onEdited?.Invoke(changed);
                }
                tcs.TrySetResult(changed);
            };
            var owner = Window.GetWindow(this);
            if (IsDirectoryNode(item)) _controller.RenameCatalog(node, owner, done);
            else _controller.EditEntity(node, owner, done);
            return tcs.Task;
        }

        /// <summary>
        /// Deletes the selected node (a catalog with all under it) after asking, and gives it back;
        /// null when nothing was deleted. The root is not deleted.
        /// </summary>
        public EaseTalkTreeNode Delete()
        {
            var item = SelectedItem;
            var node = GetBoundDataCtx(item) as EaseTalkTreeNode;
            if (node == null || !CanEdit() || _controller.DbAccessor.NodeIsRoot(node)) return null;
            var text = item.Header as string;
            if (!MsgBox.ShowYesNo("确定删除“" + text + "”" + (IsDirectoryNode(item) ? "以及其下的所有内容" : "") + "吗？")) return null;
            _controller.DbAccessor.PopNodeFromTreeI(node);
            (ItemsControl.ItemsControlFromItemContainer(item) ?? tvMain).Items.Remove(item);
            Forget(item);
            return node;
        }

        /// <summary>Shares the node of the item (null: the selected one; not the root) with other shops through the controller's dialog.</summary>
        public void Sharewithrules(TreeViewItem item)
        {
            var node = GetBoundDataCtx(item ?? SelectedItem) as EaseTalkTreeNode;
            if (node == null || !CanEdit() || _controller.DbAccessor.NodeIsRoot(node)) return;
            _controller.OnSharewithrules(node, Window.GetWindow(this), null);
        }

        private EaseTalkTreeNode _clipNode;
        private bool _clipIsCut;

        /// <summary>Takes the selected node (not the root) to be moved by the next paste (Ctrl+V) into the selected catalog.</summary>
        public void Cut()
        {
            var node = GetBoundDataCtx(SelectedItem) as EaseTalkTreeNode;
            if (node == null || !CanEdit() || _controller.DbAccessor.NodeIsRoot(node)) return;
            _clipNode = node;
            _clipIsCut = true;
        }

        /// <summary>Takes the leaf of the item (null: the selected one) to be copied by the next paste (Ctrl+V) into the selected catalog.</summary>
        public Task CopyRuleAsync(TreeViewItem item)
        {
            item = item ?? SelectedItem;
            if (IsLeafNode(item) && CanEdit())
            {
                _clipNode = GetBoundDataCtx(item) as EaseTalkTreeNode;
                _clipIsCut = false;
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// Puts the cut node (moved, and the cut is used up) or a copy of the copied leaf (a new
        /// entity) at the end of the selected catalog. A catalog is not moved into itself or under it.
        /// </summary>
        private void Paste()
        {
            var target = SelectedCatalogItem();
            var parent = GetBoundDataCtx(target) as EaseTalkTreeNode;
            if (_clipNode == null || parent == null || !CanEdit()) return;
            for (var up = target; up != null; up = ItemsControl.ItemsControlFromItemContainer(up) as TreeViewItem)
            {
                if ((GetBoundDataCtx(up) as EaseTalkTreeNode)?.EntityId == _clipNode.EntityId) return;
            }
            var node = _clipNode;
            if (_clipIsCut)
            {
                _controller.DbAccessor.UpDate(node, null);
                _clipNode = null;
            }
            else
            {
                node = node.Clone<EaseTalkTreeNode>(false);
                node.EntityId = ErenLib.Extensions.StringEx.xGenGuidB64Str();
                node.UpdateModifyTick();
            }
            _controller.DbAccessor.HandleNodeAppendAddRm(node, parent.EntityId);
            // A V2 rule pasted answers at once.
            if (node is RobotRuleEntityV2 rule) Robot.Rule.QaCiteTableV2.CiteTableManagerV2.UpdateRuleFromSyn(new List<RobotRuleEntityV2> { rule });
            LoadTree();
        }
        #endregion
    }
}
