/*
 * Runs a logistics side panel: it shows partner rows for the current buyer, lets the user send or
 * quote a selected partner's fee description into the chat editor, and raises EvWeightChanged when
 * a new positive weight is typed. Drawing is handed to LogisDataProvider.ShowData through
 * UpdateUI. UpdateUI runs on a buyer change, on refresh, through the options window callback, and
 * on wake-up when the shown buyer differs from the desk's. WakeUp and Sleep attach and detach the
 * buyer-changed handler, so the panel follows buyer changes only while awake. The heights of the
 * two grid rows are kept as persistent star values and restored on construction.
 */
using EaseTalk.Common;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalk.FenraTro.ChromeDebugger.Helper;
using EaseTalk.Options;
using EaseTalk.TopApi;
using ErenLib;
using ErenLib.Db.Sqlite;
using ErenLib.Misc;
using ErenLib.Wpf.Extensions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

#nullable disable
namespace EaseTalk.AssistWindow.Widget.Right.Logis
{
  public partial class CtlLogis : UserControl, IWakable
  {
    public event EventHandler EvWeightChanged;
    private DelayCaller _weightChangedDelayCaller;
    /// <summary>
    /// Last weight that raised EvWeightChanged; because it starts at -1, the first valid positive
    /// entry always differs and fires the event.
    /// </summary>
    public double PreWeight = -1.0;
    /// <summary>
    /// Cached owning window; read it only through Wnd, which fills it lazily.
    /// </summary>
    private WndAssist _wndDontUse;
    /// <summary>
    /// Lets WakeUp and Sleep act only on a real state change, so repeated calls of either are
    /// no-ops.
    /// </summary>
    private bool _isWakeUp = false;
    public List<Data.PartnerItemForDataGridRow> Partners;
    /// <summary>
    /// Reentrancy flag for UpdateUI, set for the span of one update.
    /// </summary>
    private bool _isUpdating = false;
    public string CurrentBuyer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public CtlLogis()
    {
      this.InitializeComponent();
      // The designer has no owning window or saved params, so the rest of the setup is skipped
      // there.
      if (DesignerProperties.GetIsInDesignMode((DependencyObject) this))
        return;
      this.rdCompanies.Height = CtlLogis.LocalParams.RowCompaniesHeight;
      this.rdDetail.Height = CtlLogis.LocalParams.RowDetailHeight;
      // Weight edits are not parsed per keystroke; each change goes through this DelayCaller,
      // which later calls OnWeightChangedDelayed.
      this._weightChangedDelayCaller = new DelayCaller(new Action(this.OnWeightChangedDelayed), 500, true);
      this.tboxWeight.TextChanged += new TextChangedEventHandler(this.OnWeightTextChanged);
      this.Loaded += new RoutedEventHandler(this.OnLoaded);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      // Waking is skipped when no WndAssist owns the control yet or its tab is not the selected
      // one, so a hidden tab does not subscribe to buyer changes.
      if (this.Wnd == null || !this.xFindAncestor<TabItem>().IsSelected)
        return;
      // The missing-key tip shows only when TopKeyManager finds no key for the seller's main nick.
      this.grdTipNoSsk.xIsVisible(!TopKeyManager.CheckKey(this.Wnd.Desk.SellerMainNick, false));
      this.WakeUp();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnWeightTextChanged(object sender, TextChangedEventArgs e)
    {
      this._weightChangedDelayCaller.CallAfterDelay();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnWeightChangedDelayed()
    {
      // Empty text is ignored; other text that won't parse, and any weight of zero or below, ends
      // in the catch block, which clears the box.
      if (string.IsNullOrEmpty(this.tboxWeight.Text.Trim()))
        return;
      double weight = 1.0;
      try
      {
        weight = Convert.ToDouble(this.tboxWeight.Text.Trim());
        if (weight <= 0.0)
          throw new Exception("");
        // Equal values do not fire again: typing 2.5 and then 2.50 both parse to 2.5, so the
        // second edit returns here.
        if (weight == this.PreWeight)
          return;
        this.PreWeight = weight;
        this.EvWeightChanged?.Invoke((object) this.tboxWeight, (EventArgs) null);
      }
      catch (Exception)
      {
        MsgBox.Show("", null);
        this.tboxWeight.Text = "";
      }
    }

    public WndAssist Wnd
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        // A failed lookup leaves the cache null, so the search repeats on later reads until a
        // WndAssist parent is found.
        if (this._wndDontUse == null)
          this._wndDontUse = this.xFindParentWindow() as WndAssist;
        return this._wndDontUse;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Sleep()
    {
      if (!this._isWakeUp)
        return;
      this._isWakeUp = false;
      this.Wnd.Desk.EvBuyerChanged -= new EventHandler<BuyerChangedEventArgs>(this.OnBuyerChanged);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WakeUp()
    {
      if (this._isWakeUp)
        return;
      this._isWakeUp = true;
      // Removing first means the handler ends up attached once, even if it was already attached.
      this.Wnd.Desk.EvBuyerChanged -= new EventHandler<BuyerChangedEventArgs>(this.OnBuyerChanged);
      this.Wnd.Desk.EvBuyerChanged += new EventHandler<BuyerChangedEventArgs>(this.OnBuyerChanged);
      // Redraws only when the last shown buyer differs from the desk's current buyer, so waking
      // for the same buyer does no work.
      if (!(this.CurrentBuyer != this.Wnd.Desk.Buyer))
        return;
      this.UpdateUI();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnBuyerChanged(object sender, BuyerChangedEventArgs e)
    {
      this.UpdateUI();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDragCompleted(object _param1, DragCompletedEventArgs _param2)
    {
      // Saves the split after a splitter drag; the constructor reads these values back.
      CtlLogis.LocalParams.RowCompaniesHeight = this.rdCompanies.Height;
      CtlLogis.LocalParams.RowDetailHeight = this.rdDetail.Height;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnSuppliersConfig(object _param1, RoutedEventArgs _param2)
    {
      // UpdateUI is passed as the callback, so the panel redraws when the options window invokes
      // it.
      EaseTalk.Options.WndOption.MyShow(this.Wnd.Desk.Seller, this.Wnd, OptionEnum.Logis, new Action(() => this.UpdateUI()));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnSendDesc(object _param1, RoutedEventArgs _param2)
    {
      string str = this.tbDesc.Text.Trim();
      // Blank or whitespace-only descriptions send nothing.
      if (string.IsNullOrEmpty(str))
        return;
      this.Wnd.Desk.Editor.Send(str, (JObject) null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnQuoteDesc(object _param1, RoutedEventArgs _param2)
    {
      string str = this.tbDesc.Text.Trim();
      if (string.IsNullOrEmpty(str))
        return;
      // Unlike OnSendDesc, this passes the text to the editor's QuoteText and does not call Send.
      this.Wnd.Desk.Editor.QuoteText(str, true, true, (JObject) null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnRefresh(object _param1, RoutedEventArgs _param2) => this.UpdateUI(true);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateUI(bool forceRefresh = false)
    {
      // Calls that arrive while an update is running are dropped. The flag is cleared after the
      // try, so a logged exception does not block later updates.
      if (this._isUpdating)
        return;
      this._isUpdating = true;
      try
      {
        DispatcherEx.xInvoke(new Action(() => Data.LogisDataProvider.ShowData(this, forceRefresh)));
      }
      catch (Exception ex)
      {
        Log.Exception(ex, "", "", 197);
      }
      this._isUpdating = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnSelectionChanged(object _param1, SelectionChangedEventArgs _param2)
    {
      Data.PartnerItemForDataGridRow selectedItem = (Data.PartnerItemForDataGridRow) this.gridMain.SelectedItem;
      // An empty selection keeps the previous description and button states.
      if (selectedItem == null)
        return;
      string feeDesc = selectedItem.Partner.FeeDesc;
      this.tbDesc.Text = feeDesc;
      // Send and Quote are enabled only when the partner has a fee description.
      bool flag = !string.IsNullOrEmpty(feeDesc);
      this.btnSend.IsEnabled = flag;
      this.btnQuote.IsEnabled = flag;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnSetSsKey(object _param1, RoutedEventArgs _param2)
    {
      string sellerMain = this.Wnd.Desk.SellerMainNick;
      if (TopKeyManager.CheckKey(sellerMain, false))
      {
        this.grdTipNoSsk.Visibility = Visibility.Collapsed;
      }
      else
      {
        // The callback ignores ok and checks the key again, so the tip follows the stored key
        // state whatever the wizard reports.
        TopKeyManager.ShowSskInputWizard(sellerMain, new Action<bool>(ok => this.grdTipNoSsk.xIsVisible(!TopKeyManager.CheckKey(sellerMain, false))));
      }
    }

    /// <summary>
    /// Keeps the two row heights across sessions. Only the numeric part is saved, and reads always
    /// rebuild Star lengths, so the default is a 3:1 split of companies to detail.
    /// </summary>
    public class LocalParams
    {
      public static GridLength RowCompaniesHeight
      {
        [MethodImpl(MethodImplOptions.NoInlining)] get
        {
          double p_paramDefaultValue = PersistentParams.GetParam("RowCompaniesHeight", 3.0);
          return new GridLength(p_paramDefaultValue, GridUnitType.Star);
        }
        [MethodImpl(MethodImplOptions.NoInlining)] set
        {
          PersistentParams.TrySaveParam("RowCompaniesHeight", value.Value);
        }
      }

      public static GridLength RowDetailHeight
      {
        [MethodImpl(MethodImplOptions.NoInlining)] get
        {
          double p_paramDefaultValue = PersistentParams.GetParam("RowDetailHeight", 1.0);
          return new GridLength(p_paramDefaultValue, GridUnitType.Star);
        }
        [MethodImpl(MethodImplOptions.NoInlining)] set
        {
          PersistentParams.TrySaveParam("RowDetailHeight", value.Value);
        }
      }
    }
  }
}
