/*
 * Login request carrying the nicks in use, the set of main nicks logging in for the first time,
 * and an InstanceGuid.
 */
using System.Collections.Generic;

namespace EaseTalkClientServerShare.Entity
{
    public class LoginUploadEntity
    {
        public UploadNickInfo[] NickDatas;

        /// <summary>
        /// 首次登陆的小二
        /// </summary>
        public HashSet<System.String> FirstLoginMainNicks;
        public string InstanceGuid;
    }

    public class UploadNickInfo
    {
        public string Nick;
    }


}
