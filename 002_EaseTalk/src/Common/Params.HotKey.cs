using EaseTalk.Options.HotKey;
using ErenLib.Db.Sqlite;
using Keys = System.Windows.Forms.Keys;

namespace EaseTalk.Common
{
    public static partial class Params
    {
        /// <summary>
        /// The global hotkeys of the assist window's actions, one for the machine (kept across
        /// runs). An action never set has its default hotkey (HotKeyHelper's constants; 备忘 has
        /// none); a cleared one has none.
        /// </summary>
        public static class HotKey
        {
            const long Cleared = -1;

            public static void SaveHotKey(HotKeyHelper.HotOp op, Keys keys)
            {
                SaveHotKey(op, false, keys);
            }

            /// <summary>Stores keys as the action's hotkey, or with isClear that it has none.</summary>
            public static void SaveHotKey(HotKeyHelper.HotOp op, bool isClear, Keys keys)
            {
                PersistentParams.TrySaveParam("Params.HotKey." + op, isClear ? Cleared : (long)keys);
            }

            /// <summary>The action's hotkey; false when it has none.</summary>
            public static bool GetHotKey(HotKeyHelper.HotOp op, out Keys keys)
            {
                var stored = PersistentParams.GetParam("Params.HotKey." + op, (long)GetDefault(op));
                keys = stored == Cleared ? Keys.None : (Keys)stored;
                return keys != Keys.None;
            }

            static Keys GetDefault(HotKeyHelper.HotOp op)
            {
                switch (op)
                {
                    case HotKeyHelper.HotOp.ChaDan: return HotKeyHelper.CHA_DAN;
                    case HotKeyHelper.HotOp.ChaJian: return HotKeyHelper.CHA_JIAN;
                    case HotKeyHelper.HotOp.ChaLian: return HotKeyHelper.CHA_LIAN;
                    case HotKeyHelper.HotOp.DinDang: return HotKeyHelper.DING_DANG;
                    case HotKeyHelper.HotOp.HeDui: return HotKeyHelper.HE_DUI;
                    case HotKeyHelper.HotOp.QinKong: return HotKeyHelper.QIN_KONG;
                    case HotKeyHelper.HotOp.ZhiSi: return HotKeyHelper.ZHI_SI;
                    default: return Keys.None;
                }
            }
        }
    }
}
