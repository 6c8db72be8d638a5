using System.Runtime.CompilerServices;

namespace EaseTalk.Help
{
    partial class HelpManager
    {
        /// <summary>The beginner's guide (tray menu "新手/入门引导").</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowGuide(params string[] keys)
        {
            OpenHelp(keys);
        }

        /// <summary>The page of the newest features (tray menu "最新功能").</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowLatest(params string[] keys)
        {
            OpenHelp(keys);
        }
    }
}
