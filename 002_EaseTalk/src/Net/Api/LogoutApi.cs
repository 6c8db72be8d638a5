/*
 * Drops null, empty and whitespace nicks and sends the rest to the Logout endpoint. The return
 * value is the call's success state.
 */
using ErenLib;
using EaseTalk.Common;
using EaseTalk.Net.Core;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity;
using System.Linq;

namespace EaseTalk.Net.Api
{
    /// <summary>
    /// 登出注销
    /// </summary>
    class LogoutApi
    { 
        internal static bool Do(string[] _nicks)
        {
            // 过滤非法账号
            _nicks = _nicks.Where(y => !string.IsNullOrWhiteSpace(y)).ToArray();
            // With no usable nick left, the server is not contacted and true is returned, so an
            // all-blank input counts as success.
            if (_nicks.Length == 0) return true;

            var downState = NetApiCaller.TransferData<string[], string>(
                ApiNameEnum.Logout,
                _nicks);
            return downState.IsOk();
        }

    }
}
