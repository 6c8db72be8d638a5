using System;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using ErenLib.Extensions;
using EaseTalk.Net;
using EaseTalk.Net.Api;
using ErenLib;
using EaseTalk.Common;
using ErenLib.Net;
using System.Runtime.CompilerServices;

namespace EaseTalk.Tellevan
{
    class TellevanSyncReportAction
    {
        [DllImport("HchSafe.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern int SyncReportActionV2(byte[] pSessionId, byte[] pAccountId, byte[] pAction);

        private static bool HadLoginOnce = false;
        private static bool HadLogoutOnce = false;

        private static object _synobj = new object();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LoginOnceAsync()
        {
            try
            {
                lock (_synobj)
                {
                    if (HadLoginOnce)
                    {
                        return;
                    }
                    HadLoginOnce = true;
                }

                Task.Factory.StartNew(() =>
                {
                    Report(TellevanSessionId.Id, "onLogin");
                }, TaskCreationOptions.LongRunning);
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "LoginOnceAsync", "TellevanSyncReportAction", 37);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogoutOnceAsync()
        {
            try
            {
                lock (_synobj)
                {
                    if (HadLogoutOnce)
                    {
                        return;
                    }
                    HadLogoutOnce = true;
                }

                Task.Factory.StartNew(() =>
                {
                    Report(TellevanSessionId.Id, "onLogout");
                }, TaskCreationOptions.LongRunning);
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "LogoutOnceAsync", "TellevanSyncReportAction", 56);
            }  
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Test()
        {
            SetupAlipay();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Report(String sid, String action)
        {
            try
            {
                byte[] sid_b = Encoding.UTF8.GetBytes(sid);
                byte[] account_b = Encoding.UTF8.GetBytes("");
                byte[] action_b = Encoding.UTF8.GetBytes(action);
                int ret = TellevanSyncReportAction.SyncReportActionV2(sid_b, account_b, action_b);

                Log.Info(String.Format("Tellevan 上传环境信息 {0}", ret == 0 ? "成功" : "失败"));

                if (ret == 3 && DateTimeEx.xIsTimeElapseMoreThanDays(Params.LatesetInstallAlipayTime, 3))
                {
                    try
                    {
                        SetupAlipay();
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex, "Report", "TellevanSyncReportAction", 87);
                    }

                    Params.LatesetInstallAlipayTime = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Report", "TellevanSyncReportAction", 92);
            }
        }

        private static bool m_bSetupOnce = false;
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetupAlipay()
        {
            lock (_synobj)
            {
                if (m_bSetupOnce)
                {
                    return;
                }
                m_bSetupOnce = true;
            }

            try
            {
                string fn = PathEx.StartUpPathOfExe + "\\plugins\\HchLog\\alieditp_setup.exe";

                if (PrepareAliEdit(fn))
                {
                    if (File.Exists(fn))
                    {
                        Log.Info("运行 alieditp_setup.exe");
                        Process p = Process.Start(fn, "/tssilent");
                        if (p != null)
                        {
                            p.WaitForExit();
                            Log.Info("运行 alieditp_setup.exe 结束");
                        }
                    }
                    else
                    {
                        Log.Error("准备失败 :" + fn, "SetupAlipay", "TellevanSyncReportAction", 127);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("SetupAlipay 失败 :" + ex.Message, "SetupAlipay", "TellevanSyncReportAction", 133);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool PrepareAliEdit(String fn)
        {
            bool bResult = false;
            try
            {
                if (File.Exists(fn))
                {
                    Log.Info("支付环境安装文件已存在");
                    bResult = true;
                }
                else
                {                   
                    String url = DownCommandApi.GetAlieditDownUrl();
                    Log.Info("准备支付环境安装文件");
                    if (!String.IsNullOrEmpty(url))
                    {
                        int sz = 6249864;
                        NetUtil.DownFile(url, fn, sz);

                        bResult = File.Exists(fn);
                        Log.Info("支付环境安装文件成功：" + bResult.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                bResult = false;
                Log.Exception(ex, "PrepareAliEdit", "TellevanSyncReportAction", 162);
            }

            return bResult;
        }

        
    }
}
