namespace EaseTalk.Common
{
    /// <summary>The names the knowledge exporters call the message boxes by.</summary>
    public static partial class MsgBox
    {
        public static bool CFLBJJIIAJJEJOBDOHKMFECGHALFFFLILGKE(string msg, string title, System.Windows.Window owner, string okText, string cancelText) => Show(msg, title, okText, cancelText);

        public static void EAMKPNKEHELLBAFCCCKDBDLIBIBAHHAKLCNP(string msg, string title, System.Windows.Window owner) => Show(msg, title);

        public static void PKBCDEGBBDALIKJHFIFEAOFPACMNGOBKPNJE(string msg) => ShowError(msg);

        /// <summary>A tip that closes by itself after a few seconds.</summary>
        public static void ShowTip(string msg) => Show(msg, "提示", 3);
    }
}
