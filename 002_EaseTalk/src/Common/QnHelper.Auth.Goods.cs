namespace EaseTalk.Common
{
    public static partial class QnHelper
    {
        /// <summary>The rights an account may be given by the shop's admin (sign-in service).</summary>
        public enum AuthorityType
        {
            V1DotOne_AdminAccount1024 = 1024,
        }

        /// <summary>The account rights the goods tab asks for (goods weight, knowledge add/clear/import/export/edit).</summary>
        public static partial class Auth
        {
            /// <summary>The seller's account may do the operation (e.g. "商品知识-新增"); tells the user when not.</summary>
            public static bool Me(string seller, string operation)
            {
                bool ok = IfHasPermit(seller);
                if (!ok) NotifyAccessOprtDenied(seller, operation);
                return ok;
            }

            public static bool Check(string seller, string operation) => Me(seller, operation);

            /// <summary>The seller's account may change the shop's goods data (weights); showTip: tell the user when not.</summary>
            public static bool HasPermission(string seller, bool showTip)
            {
                bool ok = IfHasPermit(seller);
                if (!ok && showTip) NotifyAccessOprtDenied(seller, "商品重量");
                return ok;
            }

            /// <summary>The seller's account may export the shop's goods knowledge (and its template).</summary>
            public static bool KQyQnTemplate(string seller) => IfHasPermit(seller);

            /// <summary>The seller's account has the right; otherwise the user is told to ask the shop's admin for it.</summary>
            public static bool CheckAuthorityOrWarnToContact(string seller, AuthorityType authority)
            {
                bool ok = IfHasPermit(seller);
                if (!ok) GoOperate(seller, "没有此权限（" + authority + "），请联系店铺管理员开通");
                return ok;
            }
        }
    }
}
