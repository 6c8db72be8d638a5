namespace EaseTalk.Common
{
    public static partial class QnHelper
    {
        /// <summary>
        /// Stand-in for the rights of the signed-in Qianniu account (sign-in host, not rebuilt):
        /// the rights are kept by the sign-in service, which is not here, so the seller the window
        /// works for may work on the data of his own shop.
        /// </summary>
        public static partial class Auth
        {
            public static bool IsSellerAuthed(string seller) => IfHasPermit(seller);

            /// <summary>The seller (or database account) may be moved between shared data accounts.</summary>
            public static bool IsURAuthedForOPPath(string nickOrAccount) => IfHasPermit(nickOrAccount);

            /// <summary>The main nick has a record of its rights here.</summary>
            public static bool HasAuthRecord(string mainNick) => IfHasPermit(mainNick);

            /// <summary>Tells the user that the account may not do the operation.</summary>
            public static void NotifyAccessOprtDenied(string nickOrAccount, string operation)
            {
                MsgBox.Warn(string.Format("【{0}】没有权限：{1}", nickOrAccount, operation));
            }

            /// <summary>Tells the user the step to take to give the main nick its rights (the rights are kept by the sign-in service).</summary>
            public static void GoOperate(string mainNick, string tip)
            {
                MsgBox.Warn(string.Format("【{0}】{1}", mainNick, tip));
            }

            /// <summary>
            /// A paid feature (EtAuthCfgMananger) bought for the seller's shop: the licence is kept by
            /// the sign-in service, which is not here, so no feature is authorised.
            /// </summary>
            public static bool HasAuth(string seller, string feature) => false;

            public static bool IfHasPermit(string seller) => !string.IsNullOrEmpty(seller);

            public static bool CheckPermission(string seller) => IfHasPermit(seller);

            public static bool DelRule(string seller) => IfHasPermit(seller);

            public static bool GotRightFromQnNumberWithMsgBoxNoticeHk(string seller) => IfHasPermit(seller);

            public static bool CheckAuthOrShowLogin(string seller) => IfHasPermit(seller);

            public static bool CheckAuthorizeRuleEdit(string seller) => IfHasPermit(seller);
        }
    }
}
