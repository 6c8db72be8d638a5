namespace EaseTalk.Common
{
    public static partial class QnHelper
    {
        public static partial class Auth
        {
            /// <summary>
            /// The seller may change the shop's goods data (a goods weight); like IfHasPermit, the
            /// seller the window works for may. showTips: not used here.
            /// </summary>
            public static bool QrIsAuthed(string seller, bool showTips) => IfHasPermit(seller);
        }
    }
}
