namespace EaseTalk.Common
{
    public static partial class QnHelper
    {
        /// <summary>
        /// Stand-in for the rights of the signed-in Qianniu account (sign-in host, not rebuilt):
        /// the rights are kept by the sign-in service, which is not here, so the seller the window
        /// works for may work on the data of his own shop.
        /// </summary>
        public static class Auth
        {
            public static bool IfHasPermit(string seller) => !string.IsNullOrEmpty(seller);

            public static bool CheckPermission(string seller) => IfHasPermit(seller);

            public static bool DelRule(string seller) => IfHasPermit(seller);

            public static bool GotRightFromQnNumberWithMsgBoxNoticeHk(string seller) => IfHasPermit(seller);

            public static bool IsSellerAuthed(string seller) => IfHasPermit(seller);
        }
    }
}
