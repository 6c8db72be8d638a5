/*
 * Code-behind for the main WPF window; its constructor does nothing beyond building the content
 * defined in XAML.
 */
using System.Media;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Windows;
using System.Windows.Controls;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.FileSerializer;
using ErenLib.Misc;
using EaseTalk.AssistWindow;
using EaseTalk.Common;
using EaseTalk.Common.Db;
using EaseTalk.HistoryChatRecord;
using EaseTalk.Net;
using EaseTalk.Net.Core;
using EaseTalk.QnOcr;
using EaseTalk.Version;
using Top.Api;

namespace EaseTalk
{
    public partial class MainWindow : Window
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MainWindow()
        {
            // This is generated from the XAML, and named elements are null until it has run.
            InitializeComponent();
        }
    }
}
