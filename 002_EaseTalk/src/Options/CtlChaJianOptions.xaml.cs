/*
 * A per-seller settings panel that shows the Params.ChaJian values for one seller in two radio
 * buttons and two text boxes. The constructor runs InitUI, which loads the values and remembers
 * the seller. Save writes the control state back for whichever seller it is given. RestoreDefault
 * writes the StaticValue defaults for the remembered seller and then reloads the controls. The
 * help members are not available.
 */
using EaseTalk.Help;
using System;
using System.Windows;
using System.Windows.Controls;
using EaseTalk.Common;

namespace EaseTalk.Options
{
    /// <summary>
    /// CtlChaJianOptions.xaml 的交互逻辑
    /// </summary>
    public partial class CtlChaJianOptions : UserControl, IOptions
    {
        public OptionEnum OptionType
        {
            get { return OptionEnum.ChaJian; }
        }

        /// <summary>
        /// Set only by InitUI, so RestoreDefault acts on the seller most recently loaded into the
        /// controls.
        /// </summary>
        string _seller;
        public CtlChaJianOptions(string seller)
        {
            InitializeComponent();

            InitUI(seller);
        }
        
        public HelpData GetHelpData()
        {
            // Every call throws, so this panel supplies no help data.
            throw new NotSupportedException();
        }

        public void NavHelp()
        {
            throw new NotSupportedException();
        }

        public void RestoreDefault()
        {
            // The defaults go to Params first and are then read back by InitUI, so the controls
            // show exactly what was stored; passing false selects quote mode.
            Params.ChaJian.SetInitWords(_seller, StaticValue.DefaultChaJianInitialWords);
            Params.ChaJian.SetSendType(_seller, false);
            Params.ChaJian.SetNoLogisPackTip(_seller, StaticValue.DefaultChaJianNoLogisPackTip);
            this.InitUI(_seller);
        }

        public void InitUI(string seller)
        {
            ErenLib.Util.Assert(!string.IsNullOrEmpty(seller));

            _seller = seller;
            // Exactly one of the pair is checked: send mode checks rbtSend, otherwise rbtQuote.
            if (Params.ChaJian.IsSendMode(_seller))
            {
                rbtQuote.IsChecked = false;
                rbtSend.IsChecked = true;
            }
            else
            {
                rbtQuote.IsChecked = true;
                rbtSend.IsChecked = false;
            }
            tboxInitialWords.Text = Params.ChaJian.GetInitWords(_seller);
            tboxNoLogisTip.Text = Params.ChaJian.GetNoLogisPackTip(_seller);
        }

        public void Save(string seller)
        {
            Params.ChaJian.SetInitWords(seller, tboxInitialWords.Text);            
            // IsChecked is bool?, so comparing with true treats null as false, which stores quote
            // mode.
            Params.ChaJian.SetSendType(seller, rbtSend.IsChecked == true);
            Params.ChaJian.SetNoLogisPackTip(seller, tboxNoLogisTip.Text);
        }
    }
}
