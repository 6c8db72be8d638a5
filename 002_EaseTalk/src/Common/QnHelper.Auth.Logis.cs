namespace EaseTalk.Common
{
    public static partial class QnHelper
    {
        public static partial class Auth
        {
            /// <summary>
            /// The seller may go on with an operation that asks for his rights first (deleting a
            /// freight rule); like IfHasPermit, the seller the window works for may. showTips: not used here.
            /// </summary>
            public static bool EnsureAcceptTips(string seller, bool showTips) => IfHasPermit(seller);
        }
    }
}
