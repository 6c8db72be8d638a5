/*
 * Fills the logistics panel (CtlLogis) for the desk's current seller and buyer: sender areas,
 * receiver addresses, a parcel weight and a grid of shipping companies with fees for the chosen
 * route. Lookups run on a background task and return a Data object, which is then shown in combo
 * boxes, the weight box and the grid. Each user choice (send area, receiver, weight, grid row) is
 * kept in an in-memory cache keyed by seller and buyer, and the next load moves those choices to
 * the front. Control events are detached while code fills controls and attached afterwards, so
 * filling does not trigger saves or reloads. The partner list is rebuilt whenever the send area,
 * receiver area or weight changes.
 */
using EaseTalk.AssistWindow.Widget.Right.Order.Data;
using EaseTalk.Common;
using EaseTalkClientServerShare;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Wpf.Extensions;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace EaseTalk.AssistWindow.Widget.Right.Logis.Data
{
    /// <summary>
    /// Stateless helper: every member is static, and the only shared state is the nested operation
    /// cache and the event subscriptions on the control.
    /// </summary>
    class LogisDataProvider
    {
        /// <summary>
        /// Label of the last command entry in the send-region combo; clicking it runs
        /// TbkSetAddr_MouseDown.
        /// </summary>
        private const string _strConfigSendRegion = "去淘宝【设置】发件地址";
        /// <summary>
        /// Label of the command entry that reloads send addresses through TbkDownload_MouseDown.
        /// </summary>
        private const string _downSendRegion = "【下载】发件地址";

        /// <summary>
        /// Entry point for loading or reloading the panel. Seller and buyer are read before the
        /// await, so the data matches the pair open at call time. With forceRefresh the pair's
        /// saved choices are dropped and the receiver lookup is forced. Errors are only logged, and
        /// the progress bar is hidden in every case.
        /// </summary>
        static public async void ShowData(CtlLogis ctl, bool forceRefresh = false)
        {
            string seller = ctl.Wnd.Desk.Seller;
            string buyer = ctl.Wnd.Desk.Buyer;
            ctl.grdProbar.Visibility = System.Windows.Visibility.Visible;
            try
            {
                // Set before the background work so the control knows which buyer the pending
                // result belongs to.
                ctl.CurrentBuyer = ctl.Wnd.Desk.Buyer;
                ctl.tbDesc.Text = "";
                if (forceRefresh)
                    LogisUserOperationCache.ClearItem(seller, buyer);
                // The lookups run on a long-running task so the UI stays responsive. The code
                // after the await writes to controls, so this method must be called on the UI
                // thread for the continuation to resume there.
                Data d = await Task.Factory.StartNew(() => GetData(seller, buyer, forceRefresh), TaskCreationOptions.LongRunning);
                ShowData(ctl, d);
                // Runs after ShowData because it needs the grid's ItemsSource and overrides the
                // default first-row selection.
                AdjustSelectedPartnerByOprationCache(ctl, seller, buyer);
            }
            catch (System.Exception ex)
            {
                Log.Exception(ex);
            }
            finally
            {
                ctl.grdProbar.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Reselects the grid row the user last picked for this pair by comparing company names.
        /// The cached Partner is itself a grid row, so both names carry the same "★" decoration as
        /// long as the partner-only setting is unchanged. Nothing happens when there is no cache,
        /// no saved row or no match.
        /// </summary>
        static private void AdjustSelectedPartnerByOprationCache(CtlLogis ctl, string seller, string buyer)
        {
            var item = LogisUserOperationCache.GetUserOperation(seller, buyer, false);
            if (item == null) return;
            if (item.Partner == null) return;
            var list = ctl.gridMain.ItemsSource as List<PartnerItemForDataGridRow>;
            if (list == null) return;
            int idx = list.FindIndex(x => x.CompanyName == item.Partner.CompanyName);
            if (idx < 0) return;
            ctl.gridMain.SelectedIndex = idx;
        }

        /// <summary>
        /// Reorders the freshly loaded data so cached choices come first. Example: send list [A, B,
        /// C] with cached B becomes [B, A, C]. A cached receiver replaces any address with an equal
        /// Area and moves to the front. This runs on the background task, before the partners are
        /// computed.
        /// </summary>
        static private void AdjustDataByOprationCache(Data d, string seller, string buyer)
        {
            var item = LogisUserOperationCache.GetUserOperation(seller, buyer, false);
            if (item == null) return;
            if (item.Recieve != null)
            {
                // With no loaded addresses, the cached choice becomes the only entry.
                if (d.RecieverAddrs.xIsNullOrEmpty())
                {
                    d.RecieverAddrs = new List<RecieverAddr> { item.Recieve };
                }
                else
                {
                    d.RecieverAddrs.xRemove(x => x.Area.IsEqual(item.Recieve.Area));
                    d.RecieverAddrs.Insert(0, item.Recieve);
                }
            }
            if (item.Send != null)
            {
                if (d.SendAddrs.xIsNullOrEmpty())
                {
                    d.SendAddrs = new List<Area3Level> { item.Send };
                }
                else
                {
                    d.SendAddrs.xRemove(x => x.IsEqual(item.Send));
                    d.SendAddrs.Insert(0, item.Send);
                }
            }
            // Weight is nullable in the cache, so only a weight the user actually entered replaces
            // the loaded one (which GetReciever always sets to 1).
            if (item.Weight != null)
            {
                d.Weight = (double)item.Weight;
            }
        }

        /// <summary>
        /// Shows the loaded data in the order send area, receiver, weight, grid.
        /// </summary>
        static private void ShowData(CtlLogis ctl, Data d)
        {
            // Runs even when d is null, so the send combo always gets its download and settings
            // entries.
            ShowSendAddr(ctl, d?.SendAddrs); //发件地址放在前面操作 
            // Without a send address the rest of the panel keeps its previous contents.
            if (d == null || d.SendAddrs.xIsNullOrEmpty())
            {
                return;
            }
            ShowRecieveAddr(ctl, d.RecieverAddrs);
            ShowWeight(ctl, d.Weight);//调用 ShowWeight 的 ui thread 中调用 
            // If Partners is empty, the grid handler stays detached until a later load brings
            // partners.
            ctl.gridMain.SelectionChanged -= GridMain_SelectionChanged;
            ctl.gridMain.ItemsSource = d.Partners;
            if (!d.Partners.xIsNullOrEmpty())
            {
                //selectedchanged 事件要还原回去 否则上面操作 SelectionChanged 事件会被多弹几次！
                ctl.gridMain.SelectedIndex = 0;//调用 ctl.gridMain.ItemsSource = d.Partners 的 ui thread 中调用 
                ctl.gridMain.SelectionChanged += GridMain_SelectionChanged;
            }
        }

        /// <summary>
        /// Records the row the user picks so AdjustSelectedPartnerByOprationCache can restore it.
        /// It also fires when UpdatePartners selects row 0, so a recomputed list saves its first
        /// row.
        /// </summary>
        static private void GridMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var ds = sender as DataGrid;
            if (ds == null) return;
            var ctl = ds.xFindAncestor<CtlLogis>();
            var item = ds.SelectedItem as PartnerItemForDataGridRow;
            if (item == null) return;
            LogisUserOperationCache.SaveGridSelectIndexChanged(item, ctl.Wnd.Desk.Seller, ctl.Wnd.Desk.Buyer);
        }

        /// <summary>
        /// Puts the weight into the text box, with 0 or negative values shown as 1 (e.g. 0 -&gt;
        /// "1"), and keeps exactly one weight-change subscription across repeated loads.
        /// </summary>
        static private void ShowWeight(CtlLogis ctl, double weight)
        {
            if (weight <= 0)
                weight = 1;
            ctl.PreWeight = weight;//给默认值 先！
            ctl.tboxWeight.Text = "" + weight;
            ctl.EvWeightChanged -= Ctl_EvWeightChanged;//禁用事件监听以免重复多次执行 2次！
            ctl.EvWeightChanged += Ctl_EvWeightChanged;
        }

        /// <summary>
        /// Rebuilds the partner list from the current combos, then caches the weight.
        /// GetWeightFromCtl may already have reset invalid text to "1", so the saved value is never
        /// below or equal to 0.
        /// </summary>
        static private void Ctl_EvWeightChanged(object sender, System.EventArgs e) //选择重量
        {
            var tbox = sender as TextBox;
            var ctl = tbox.xFindAncestor<CtlLogis>();
            UpdatePartners(ctl);
            var w = GetWeightFromCtl(ctl);
            LogisUserOperationCache.SaveWeight(w, ctl.Wnd.Desk.Seller, ctl.Wnd.Desk.Buyer);
        } //Ctl_EvWeightChanged

        /// <summary>
        /// Shows the buyer name, the multi-address picker, and then the first address's area in the
        /// three combos, or empty combos when there is no address.
        /// </summary>
        static private void ShowRecieveAddr(CtlLogis ctl, List<RecieverAddr> recieverAddrs)
        {
            ctl.runBuyer.Text = ctl.Wnd.Desk.Buyer;
            ShowMultiRecieveAddr(ctl, recieverAddrs);
            if (recieverAddrs.xCount() > 0)
            {
                ShowRecieveAddrDetail(recieverAddrs[0], ctl);
            }
            else
            {
                ShowEmptyRecieveAddr(ctl);
            }
        }

        /// <summary>
        /// Leaves only the province list filled, with nothing selected, and clears city, town and
        /// the address label. Events are detached so clearing the combos does not run the cascade
        /// handlers.
        /// </summary>
        static private void ShowEmptyRecieveAddr(CtlLogis ctl)
        {
            Detach3AddrComboSelectionChangedEvent(ctl);

            InitAreaCombo(ctl.cboRecieveProvince, AreaMgr.GetProvinceList());
            InitAreaCombo(ctl.cboRecieveCity);
            InitAreaCombo(ctl.cboRecieveTown);
            ctl.lblReceiveAddr.Text = "";

            Atach3AddrComboSelectionChangedEvent(ctl);
        }

        /// <summary>
        /// Fills province, city and town lists for the address's area and selects its entries with
        /// handlers detached. Otherwise the cascade handlers would replace city and town with each
        /// list's first entry. The address is then checked against the seller's alert keywords. A
        /// match shows in red with the matched words, otherwise the address shows in gray, and
        /// right-click copies the text.
        /// </summary>
        static private void ShowRecieveAddrDetail(RecieverAddr ra, CtlLogis ctl)
        {
            var recva = ra.Area;
            Detach3AddrComboSelectionChangedEvent(ctl);
            InitAreaCombo(ctl.cboRecieveProvince, AreaMgr.GetProvinceList(), recva.Province);
            InitAreaCombo(ctl.cboRecieveCity, AreaMgr.GetCityList(recva.Province), recva.City);
            InitAreaCombo(ctl.cboRecieveTown, AreaMgr.GetTownList(recva.City), recva.Town);
            Atach3AddrComboSelectionChangedEvent(ctl);
            string key = GetOutOfRegionKey(ra.Addr, ctl.Wnd.Desk.Seller);
            string addr = null;
            if (!string.IsNullOrEmpty(key))
            {
                ctl.lblReceiveAddr.Foreground = System.Windows.Media.Brushes.Red;
                addr = $"地区不符合:{key}\r\n{ra.Addr}";
            }
            else
            {
                ctl.lblReceiveAddr.Foreground = System.Windows.Media.Brushes.Gray;
                addr = $"收件:\r\n{ra.Addr}";
            }
            ctl.lblReceiveAddr.Text = addr;
            if (addr != null)
                ctl.lblReceiveAddr.xCopyToClipboardOnRightClick(addr);
        }

        /// <summary>
        /// Removing before adding keeps exactly one subscription per combo, even if this is called
        /// twice in a row.
        /// </summary>
        static private void Atach3AddrComboSelectionChangedEvent(CtlLogis ctl)
        {
            ctl.cboRecieveProvince.SelectionChanged -= CboRecieveProvince_SelectionChanged;
            ctl.cboRecieveCity.SelectionChanged -= CboRecieveCity_SelectionChanged;
            ctl.cboRecieveTown.SelectionChanged -= CboRecieveTown_SelectionChanged;

            ctl.cboRecieveProvince.SelectionChanged += CboRecieveProvince_SelectionChanged;
            ctl.cboRecieveCity.SelectionChanged += CboRecieveCity_SelectionChanged;
            ctl.cboRecieveTown.SelectionChanged += CboRecieveTown_SelectionChanged;
        }

        /// <summary>
        /// Last step of the province -&gt; city -&gt; town cascade. It builds the area from all
        /// three combos, saves it as the receiver and rebuilds the partner list. Clearing the town
        /// items fires this with index -1, which returns early.
        /// </summary>
        static private void CboRecieveTown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cbox = sender as ComboBox;
            if (cbox.SelectedIndex < 0)
                return;
            var ctl = cbox.xFindAncestor<CtlLogis>();


            var p = ctl.cboRecieveProvince.SelectedItem.ToString().Trim();
            var c = ctl.cboRecieveCity.SelectedItem.ToString().Trim();
            var t = ctl.cboRecieveTown.SelectedItem.ToString().Trim();
            var recva = new Area3Level(p, c, t);
            LogisUserOperationCache.SaveRecieveAddr(recva, ctl.Wnd.Desk.Seller, ctl.Wnd.Desk.Buyer);

            UpdatePartners(ctl, recva);
        }//CboRecieveTown_SelectionChanged 

        /// <summary>
        /// When no receiver area is passed, it is read from the combos only if all three have a
        /// selection. Otherwise it stays null and the partner grid is hidden.
        /// </summary>
        static private void UpdatePartners(CtlLogis ctl, Area3Level recva = null)
        {
            if (recva == null && ctl.cboRecieveProvince.SelectedItem != null
                && ctl.cboRecieveCity.SelectedItem != null && ctl.cboRecieveTown.SelectedItem != null)
            {
                var p = ctl.cboRecieveProvince.SelectedItem.ToString().Trim();
                var c = ctl.cboRecieveCity.SelectedItem.ToString().Trim();
                var t = ctl.cboRecieveTown.SelectedItem.ToString().Trim();
                recva = new Area3Level(p, c, t);
            }
            Area3Level senda = GetSendAddrFromCtl(ctl);
            UpdatePartners(ctl, senda, recva);
        }

        /// <summary>
        /// Address entries carry their Area3Level in Tag (set in ShowSendAddr). The command entries
        /// have no Tag and yield null.
        /// </summary>
        static private Area3Level GetSendAddrFromCtl(CtlLogis ctl)
        {
            var tboxSendAddr = ctl.cboSendRegion.SelectedItem as TextBlock;
            return tboxSendAddr.Tag as Area3Level;
        }

        /// <summary>
        /// Refills the town list for the chosen city and selects its first town. With handlers
        /// attached, that selection runs CboRecieveTown_SelectionChanged, which saves and
        /// recomputes. The -1 index produced by clearing the items is ignored.
        /// </summary>
        static private void CboRecieveCity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cbox = sender as ComboBox;
            if (cbox.SelectedIndex < 0)
                return;
            string c = cbox.SelectedItem.ToString();
            if (!string.IsNullOrEmpty(c))
            {
                var ctl = cbox.xFindAncestor<CtlLogis>();
                var list = AreaMgr.GetTownList(c);
                string t = list[0];
                InitAreaCombo(ctl.cboRecieveTown, list, t);
            }
        }

        /// <summary>
        /// Refills the city list for the chosen province and selects its first city, which cascades
        /// through the city handler to the town handler.
        /// </summary>
        static private void CboRecieveProvince_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cbox = sender as ComboBox;
            var item = cbox.SelectedItem;
            string p = item.ToString();
            if (!string.IsNullOrEmpty(p))
            {
                var ctl = cbox.xFindAncestor<CtlLogis>();
                var list = AreaMgr.GetCityList(p);
                string c = list[0];
                InitAreaCombo(ctl.cboRecieveCity, list, c);
            }
        }

        /// <summary>
        /// Counterpart of Atach3AddrComboSelectionChangedEvent, used around code that fills the
        /// combos.
        /// </summary>
        static private void Detach3AddrComboSelectionChangedEvent(CtlLogis ctl)
        {
            ctl.cboRecieveProvince.SelectionChanged -= CboRecieveProvince_SelectionChanged;
            ctl.cboRecieveCity.SelectionChanged -= CboRecieveCity_SelectionChanged;
            ctl.cboRecieveTown.SelectionChanged -= CboRecieveTown_SelectionChanged;
        }

        /// <summary>
        /// Collects every alert keyword, from the seller's comma-separated setting with empty
        /// entries dropped, that the address contains, and returns them joined as CSV. Example:
        /// setting "X,,Y" with an address containing only Y gives "Y". The caller treats a null or
        /// empty result as no match.
        /// </summary>
        static private string GetOutOfRegionKey(string addr, string seller)
        {
            var keys = new List<string>();

            var limitStr = Params.Logis.GetAlertKeywords(seller);
            var excludes = limitStr.xSplitByComma(System.StringSplitOptions.RemoveEmptyEntries).Create<string>();
            foreach (string key in excludes)
            {
                if (addr.Contains(key))
                    keys.Add(key);
            }
            return keys.xToCsvStringWithoutEscape();
        }

        /// <summary>
        /// Clears the combo, adds the list and selects the entry equal to str. If str is missing or
        /// absent, nothing is selected. Called with only the combo, it just empties it.
        /// </summary>
        static private void InitAreaCombo(ComboBox cbo,
            List<string> list = null, string str = null)
        {
            cbo.Items.Clear();
            if (list != null)
            {
                cbo.Items.xAddRange(list);
                if (str != null)
                {
                    int idx = list.FindIndex(x => x == str);
                    if (idx >= 0)
                    {
                        cbo.SelectedIndex = idx;
                    }
                }
            }
        }//InitAreaCombo 

        /// <summary>
        /// The picker is shown only for more than one address. Each entry carries its RecieverAddr
        /// in Tag, and index 0 matches the address ShowRecieveAddr shows first.
        /// </summary>
        static private void ShowMultiRecieveAddr(CtlLogis ctl, List<RecieverAddr> recieverAddrs)
        {
            if (recieverAddrs.xCount() > 1)
            {
                ctl.cboRecieveAddrs.Visibility = System.Windows.Visibility.Visible;
                ctl.cboRecieveAddrs.Items.Clear();
                ctl.cboRecieveAddrs.Tag = recieverAddrs;
                foreach (var ra in recieverAddrs)
                {
                    var tb = TextBlockEx.Create(ra.Addr);
                    tb.Tag = ra;
                    tb.MouseDown += TbkRecievedAddr_MouseDown;
                    ctl.cboRecieveAddrs.Items.Add(tb);
                }
                ctl.cboRecieveAddrs.SelectedIndex = 0;
            }
            else
            {
                ctl.cboRecieveAddrs.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Clicking an address saves it as the pair's receiver and shows its area and text. The
        /// combos are filled with handlers detached, so this path does not itself rebuild the
        /// partner list.
        /// </summary>
        static private void TbkRecievedAddr_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                var tb = sender as TextBlock;
                var ctl = tb.xFindAncestor<CtlLogis>();
                var ra = tb.Tag as RecieverAddr;
                LogisUserOperationCache.SaveRecieveAddr(ra, ctl.Wnd.Desk.Seller, ctl.Wnd.Desk.Buyer);
                ShowRecieveAddrDetail(ra, ctl);
            }
            catch (System.Exception ex)
            {
                Log.Exception(ex);
                Common.MsgBox.Show(ex.Message);
            }
        }//TbkRecievedAddr_MouseDown 

        /// <summary>
        /// Rebuilds the send combo: one entry per area (a null list adds none), then a separator
        /// and the two command entries. The first area is selected and saved for the pair, so after
        /// the cache reordering in GetData the cached choice stays current.
        /// </summary>
        static private void ShowSendAddr(CtlLogis ctl, List<Area3Level> sendAddrs)
        {
            ctl.cboSendRegion.Items.Clear();
            foreach (var sendAddr in sendAddrs.xSafeForEach())
            {
                var tb = TextBlockEx.Create(sendAddr.ToString());
                tb.Tag = sendAddr;
                tb.MouseDown += TbkSendRegion_MouseDown;
                ctl.cboSendRegion.Items.Add(tb);
            }
            if (ctl.cboSendRegion.Items.Count > 0)
            {
                ctl.cboSendRegion.SelectedIndex = 0;
                LogisUserOperationCache.SaveSendAddr(sendAddrs[0], ctl.Wnd.Desk.Seller, ctl.Wnd.Desk.Buyer);
            }
            ctl.cboSendRegion.Items.Add(new System.Windows.Controls.Separator());
            var tbkUpdate = TextBlockEx.Create(_downSendRegion);
            tbkUpdate.MouseDown += TbkDownload_MouseDown;
            ctl.cboSendRegion.Items.Add(tbkUpdate);
            var tbkSet = TextBlockEx.Create(_strConfigSendRegion);
            tbkSet.MouseDown += TbkSetAddr_MouseDown;

            ctl.cboSendRegion.Items.Add(tbkSet);
        }//ShowSendAddr 

        /// <summary>
        /// Reloads send addresses for the seller's main nick, then asks the control to refresh its
        /// UI. Handled stops the click from being routed further.
        /// </summary>
        static private void TbkDownload_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                e.Handled = true;
                var tb = sender as TextBlock;
                var ctl = tb.xFindAncestor<CtlLogis>();
                SendAddrHelper.GetSendAddr(ctl.Wnd.Desk.SellerMainNick, true);
                ctl.UpdateUI(false);
            }
            catch (System.Exception ex)
            {
                Log.Exception(ex);
                Common.MsgBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Choosing a send area stores it as the persistent default for the seller's main nick and
        /// in the session cache, then rebuilds partners with the receiver read from the combos'
        /// text.
        /// </summary>
        static private void TbkSendRegion_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                e.Handled = true;
                var tb = sender as TextBlock;
                var senda = tb.Tag as Area3Level;
                var ctl = tb.xFindAncestor<CtlLogis>();
                string seller = ctl.Wnd.Desk.Seller;
                string buyer = ctl.Wnd.Desk.Buyer;
                SetDefaultSendAddr(ctl.Wnd.Desk.SellerMainNick, senda);
                LogisUserOperationCache.SaveSendAddr(senda, seller, buyer);
                Area3Level recva = GetRecieveAddrFromCtl(ctl);
                UpdatePartners(ctl, senda, recva);
            }
            catch (System.Exception ex)
            {
                Log.Exception(ex);
                Common.MsgBox.Show(ex.Message);
            }
        }//TbkSendRegion_MouseDown 

        /// <summary>
        /// Shows the grid only when both areas are known. Otherwise the grid is collapsed and its
        /// old ItemsSource is left in place. The new list gets row 0 selected, which the grid
        /// handler saves if attached.
        /// </summary>
        static private void UpdatePartners(CtlLogis ctl, Area3Level senda, Area3Level recva)
        {
            double weightKg = GetWeightFromCtl(ctl);
            if (recva != null && senda != null)
            {
                ctl.grdPartner.Visibility = System.Windows.Visibility.Visible;
                var list = GetLogisList(senda, recva, weightKg, ctl.Wnd.Desk.Seller);
                ctl.gridMain.ItemsSource = list;
                if (list.xCount() > 0)
                {
                    ctl.gridMain.SelectedIndex = 0;
                }
            }
            else
            {
                ctl.grdPartner.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        static private double GetWeightFromCtl(CtlLogis ctl)
        {
            double weightKg = 1;
            try
            {
                weightKg = System.Convert.ToDouble(ctl.tboxWeight.Text.Trim());
                if (weightKg <= 0)
                    throw new System.Exception("请输入正确的重量: " + weightKg);
            }
            catch (System.Exception ex)
            {
                weightKg = 1;
                ctl.tboxWeight.Text = "1";
                Log.Exception(ex);
            }

            return weightKg;
        }
        /// <summary>
        /// Uses the combos' Text and returns an area only if AreaMgr knows the triple (code other
        /// than -1). Otherwise it returns null, which hides the partner grid.
        /// </summary>
        static private Area3Level GetRecieveAddrFromCtl(CtlLogis ctl)
        {
            Area3Level recva = null;
            string provice = ctl.cboRecieveProvince.Text.Trim();
            string city = ctl.cboRecieveCity.Text.Trim();
            string town = ctl.cboRecieveTown.Text.Trim();
            long areacode = AreaMgr.GetAreaCode(provice, city, town);
            if (areacode != -1)
            {
                recva = new Area3Level(provice, city, town);
            }

            return recva;
        }//GetRecieveAddrFromCtl 

        /// <summary>
        /// Shows an explanatory message and then navigates the desk to the named tool section.
        /// </summary>
        static private void TbkSetAddr_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                e.Handled = true;
                var tb = sender as TextBlock;
                var ctl = tb.xFindAncestor<CtlLogis>();
                string msg = "当前版本暂不支持从易推-千牛一键提取发件地址，因耗费的时间过长。后续版本支持！因此请在淘宝卖家中心-物流中心-物流工具（裹裹）-设置-发货地址管理中添加此地址，然后打开裹裹提取";
                Common.MsgBox.Show(msg);
                ctl.Wnd.Desk.NavToBankuai("物流工具");
            }
            catch (System.Exception ex)
            {
                Log.Exception(ex);
                Common.MsgBox.Show(ex.Message);
            }
        }//TbkSetAddr_MouseDown

        /// <summary>
        /// Runs on the background task. Send addresses come from the seller's main nick, and
        /// receivers only when send addresses exist and both names are present. Cached choices are
        /// applied before the partners are computed, so the first send area and first receiver area
        /// used below are the user's previous picks when they exist.
        /// </summary>
        static private Data GetData(string seller, string buyer, bool forceRefresh)
        {
            Data d = new Data();
            string main = TbNickHelper.GetMainPart(seller);
            string buyerMain = TbNickHelper.GetMainPart(buyer);
            if (!string.IsNullOrEmpty(main))
                d.SendAddrs = GetSendAddr(main);
            if (!d.SendAddrs.xIsNullOrEmpty() &&
                !string.IsNullOrEmpty(seller) && !string.IsNullOrEmpty(buyerMain))
            {
                d.RecieverAddrs = GetReciever(seller, buyerMain, out d.Weight, forceRefresh);
                AdjustDataByOprationCache(d, seller, buyer); //一定要使用  d.RecieverAddrs 赋值后的数据！

                if (d.SendAddrs.xCount() > 0 && d.RecieverAddrs.xCount() > 0)
                {
                    d.Partners = GetLogisList(d.SendAddrs[0], d.RecieverAddrs[0].Area, d.Weight, seller);
                }
            }
            return d;
        }

        //senderMainNick
        static public List<Area3Level> GetSendAddr(string sellerMain)
        {
            var list = SendAddrHelper.GetSendAddr(sellerMain, false);
            if (!list.xIsNullOrEmpty())
            {
                var defa = GetDefaultSendAddr(sellerMain);
                if (defa != null && !list[0].IsEqual(defa))
                {
                    list.xRemove(x => x.IsEqual(defa));
                    list.Insert(0, defa);
                }
            }
            return list;
        }

        /// <summary>
        /// The default is persisted per main nick under the "DefaultSendAddr" key, with null
        /// meaning none.
        /// </summary>
        static private Area3Level GetDefaultSendAddr(string sellerMain)
        {
            return ErenLib.Db.Sqlite.PersistentParams.GetParam2Key<Area3Level>("DefaultSendAddr", sellerMain, null);
        }
        static public void SetDefaultSendAddr(string sellerMain, Area3Level area)
        {
            ErenLib.Db.Sqlite.PersistentParams.TrySaveParam2Key("DefaultSendAddr", sellerMain, area);
        }

        /// <summary>
        /// Returns the receiver addresses for the pair. The weight is always reported as 1, so any
        /// other weight comes from the cache or the user.
        /// </summary>
        static public List<RecieverAddr> GetReciever(string seller, string buyerMain,
            out double weightKg, bool forceRefresh = false)
        {
            List<BasicTradeData> trades;
            var r = RecieverAddrHelper.GetReciever(seller, buyerMain, out trades, forceRefresh);
            weightKg = 1;
            return r;
        }

        /// <summary>
        /// Builds the grid rows for a route. When the partner-only setting is on, non-partner
        /// companies are dropped. The rest are ordered by LogisPartner.GetIndex ascending. A star
        /// marks partners only when all companies are shown, and each fee is formatted for the
        /// given weight.
        /// </summary>
        static public List<PartnerItemForDataGridRow> GetLogisList
            (Area3Level senda, Area3Level recva, double weightKg, string seller)
        {
            List<PartnerItemForDataGridRow> list = new List<PartnerItemForDataGridRow>();
            var outofRange = Params.Logis.IsOnlyShowMyPartner(seller);
            List<PartnerItem> plist = PartnerItemHelper.GetLogisList(senda, recva, seller);
            if (outofRange) //排除
            {
                plist.xRemove(x => !LogisPartner.IsPartner(x.CompanyName, seller));
            }
            plist.Sort((l, r) => { return LogisPartner.GetIndex(l, seller).CompareTo(LogisPartner.GetIndex(r, seller)); });
            foreach (var pi in plist)
            {
                string compName = !outofRange && LogisPartner.IsPartner(pi.CompanyName, seller) ?
                    (pi.CompanyName + "★") : pi.CompanyName;
                var fee = pi.GetFeeStr(weightKg);
                var prfi = new PartnerItemForDataGridRow
                {
                    CompanyName = compName,
                    Days = pi.Days,
                    Fee = fee,
                    Partner = pi
                };
                list.Add(prfi);
            }
            return list;
        }

        /// <summary>
        /// Result passed from the background lookup to the UI. Lists stay null when a stage was
        /// skipped, and a Weight of 0 is shown as 1.
        /// </summary>
        class Data
        {
            public List<Area3Level> SendAddrs;
            public List<RecieverAddr> RecieverAddrs;
            public double Weight;
            public List<PartnerItemForDataGridRow> Partners;
        }//NestedClass Data 

        /// <summary>
        /// In-memory record of the user's choices per seller and buyer, created with a limit
        /// argument of 500. Entries are created lazily by the Save methods and removed on forced
        /// refresh.
        /// </summary>
        static class LogisUserOperationCache
        {
            static ErenLib.Collection.Cache<string, Item> _cache = new ErenLib.Collection.Cache<string, Item>(500);

            /// <summary>
            /// Key format example: seller "s" and buyer "b" give "s|b".
            /// </summary>
            static public string GetKey(string seller, string buyer)
            {
                return $"{seller}|{buyer}";
            }
            /// <summary>
            /// Returns null for an unknown pair unless createIfNotExist is set, in which case an
            /// empty Item is stored and returned.
            /// </summary>
            static public Item GetUserOperation(string seller, string buyer, bool createIfNotExist)
            {
                Item r = null;
                string k = GetKey(seller, buyer);
                if (!_cache.TryGetValue(k, ref r) && createIfNotExist)
                {
                    r = new Item();
                    _cache[k] = r;
                }
                return r;
            }

            static public void SaveSendAddr(Area3Level send, string seller, string buyer)
            {
                var item = GetUserOperation(seller, buyer, true);
                item.Send = send;
            }

            internal static void ClearItem(string seller, string buyer)
            {
                string k = GetKey(seller, buyer);
                _cache.Remove(k);
            }

            internal static void SaveRecieveAddr(RecieverAddr recieve, string seller, string buyer)
            {
                var item = GetUserOperation(seller, buyer, true);
                item.Recieve = recieve;
            }
            /// <summary>
            /// Wraps a bare area from the town combo into a RecieverAddr so both receiver paths
            /// share one cache field.
            /// </summary>
            internal static void SaveRecieveAddr(Area3Level recva, string seller, string buyer)
            {
                var r = new RecieverAddr(recva);
                SaveRecieveAddr(r, seller, buyer);
            }

            internal static void SaveWeight(double w, string seller, string buyer)
            {
                var item = GetUserOperation(seller, buyer, true);
                item.Weight = w;
            }

            internal static void SaveGridSelectIndexChanged(PartnerItemForDataGridRow partner, string seller, string buyer)
            {
                var item = GetUserOperation(seller, buyer, true);
                item.Partner = partner;
            }

            /// <summary>
            /// A null field means the user made no choice of that kind; Weight is nullable for the
            /// same reason.
            /// </summary>
            public class Item
            {
                public Area3Level Send;
                public RecieverAddr Recieve;
                public double? Weight;
                public PartnerItemForDataGridRow Partner;
            }
        }//NestedClass LogisUserOperationCache 
    }
}
