/*
 * A per-seller settings panel for Params.Hedui with several controls: a send/quote radio pair,
 * checkboxes for appending buyer message, invoice info and SKU, an address-difference tip
 * checkbox, three SKU-addition radio buttons and an initial-words text box. InitUI loads the
 * stored values and remembers the seller for RestoreDefault. Save reads the controls back for the
 * seller it is passed. The SKU-addition group box is visible only while SKU appending is on.
 * InitUI sets this from the stored flag, and the checkbox handlers keep it in step after the user
 * ticks or clears the box.
 */
using EaseTalk.Help;
using ErenLib;
using ErenLib.Wpf.Extensions;
using System;
using System.Windows;
using System.Windows.Controls;
using EaseTalk.Common;

namespace EaseTalk.Options
{
    /// <summary>
    /// CtlHeDuiOptions.xaml 的交互逻辑
    /// </summary>
    public partial class CtlHeDuiOptions : UserControl, IOptions
    {
        public CtlHeDuiOptions(string seller)
        {
            InitializeComponent();

            // InitUI also stores _seller; unlike the ChaJian panel, it does not check the seller
            // for null or empty first.
            this.InitUI(seller);
        }


        public void InitUI(string seller)
        {
            _seller = seller;
            if (Params.Hedui.IsSendMode(_seller))
            {
                rbtSend.IsChecked = true;
                rbtQuote.IsChecked = false;
            }
            else
            {
                rbtSend.IsChecked = false;
                rbtQuote.IsChecked = true;
            }
            cboxBuyerMsg.IsChecked = Params.Hedui.IsAppendBuyerMessage(_seller);
            cboxInvoice.IsChecked = Params.Hedui.IsAppendBuyerInvoiceInfo(_seller);
            cboxSku.IsChecked = Params.Hedui.IsAppendSku(_seller);

            // Visibility follows the stored SKU flag, so the addition choices appear only when SKU
            // appending is saved as on.
            gboxSkuAddition.xIsVisible(Params.Hedui.IsAppendSku(_seller));
            cboxTipAddrDiff.IsChecked = Params.Hedui.IsTipAddrDiff(_seller);

            // Only one SKU radio button is set here. Any value other than GoodsTitle or GoodsUrl,
            // including None, selects rbtSkuNoAddtion.
            switch (Params.Hedui.GetSkuAdditType(_seller))
            {
                case Params.Hedui.SkuAppendInfoEnum.GoodsTitle:
                    rbtSkuGoodsTitle.IsChecked = true;
                    break;
                case Params.Hedui.SkuAppendInfoEnum.GoodsUrl:
                    rbtSkuGoodsUrl.IsChecked = true;
                    break;
                default:
                    rbtSkuNoAddtion.IsChecked = true;
                    break;
            }

            tboxInitialWords.Text = Params.Hedui.GetInitWords(_seller);
        }
        string _seller;

        public OptionEnum OptionType
        {
            get { return OptionEnum.HeDui; }
        }

        public HelpData GetHelpData()
        {
            throw new NotSupportedException();
        }

        public void NavHelp()
        {
            throw new NotSupportedException();
        }

        public void RestoreDefault()
        {
            Params.Hedui.SetInitWords(_seller, StaticValue.DefaultHeduiInitialWords);

            Params.Hedui.SetAppendBuyerMessage(_seller, false);
            Params.Hedui.SetAppendInvoice(_seller, false);
            Params.Hedui.SetAppendSKU(_seller, false);
            Params.Hedui.SetSendType(_seller, false);
            // The address-difference tip defaults to on, while the three append flags default to
            // off.
            Params.Hedui.SetTipAddrDiff(_seller, true);

            // The default SKU addition is GoodsUrl even though SKU appending defaults to off. The
            // group box is hidden, but it shows the URL choice once the box is ticked.
            Params.Hedui.SetSkuAppendinfoType(_seller, Params.Hedui.SkuAppendInfoEnum.GoodsUrl);
            InitUI(_seller);
        }

        public void Save(string seller)
        {
            Params.Hedui.SetInitWords(seller, tboxInitialWords.Text);

            Params.Hedui.SetAppendBuyerMessage(seller, cboxBuyerMsg.IsChecked == true);
            Params.Hedui.SetAppendInvoice(seller, cboxInvoice.IsChecked == true);
            Params.Hedui.SetAppendSKU(seller, cboxSku.IsChecked == true);
            Params.Hedui.SetSendType(seller, rbtSend.IsChecked == true);
            Params.Hedui.SetTipAddrDiff(seller, cboxTipAddrDiff.IsChecked == true);

            // None is the fallback when neither the URL nor the title button is checked, which
            // covers rbtSkuNoAddtion. GoodsUrl is tested first, so it wins if both are somehow
            // true.
            Params.Hedui.SkuAppendInfoEnum t = Params.Hedui.SkuAppendInfoEnum.None;
            if (rbtSkuGoodsUrl.IsChecked == true)
            {
                t = Params.Hedui.SkuAppendInfoEnum.GoodsUrl;
            }
            else if (rbtSkuGoodsTitle.IsChecked == true)
            {
                t = Params.Hedui.SkuAppendInfoEnum.GoodsTitle;
            }
            Params.Hedui.SetSkuAppendinfoType(seller, t);
        }

        private void cboxSku_Checked(object sender, RoutedEventArgs e)
        {
            // The change shows immediately in the panel, but nothing is stored until Save runs.
            this.gboxSkuAddition.Visibility = Visibility.Visible;
        }

        private void cboxSku_Unchecked(object sender, RoutedEventArgs e)
        {
            // Collapsed removes the group from layout. Its radio selection still exists and is
            // still written by Save.
            this.gboxSkuAddition.Visibility = Visibility.Collapsed;
        }
    }
}
