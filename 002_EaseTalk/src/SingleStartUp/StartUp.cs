using ErenLib;
using ErenLib.Extensions;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;

namespace EaseTalk.SingleStartUp
{
    public class StartUp
    {
        /// <summary>
        /// WPF needs the entry thread to be STA.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                // A true result exits before the mutex is taken, so this path never blocks a
                // normal launch.
                if (Testor.Test())
                {
                    return;
                }
                
                bool createNew;
                // The using keeps the mutex for the whole app.Run, so a later launch gets
                // createNew false. The name must stay the same, or the single-instance check stops
                // seeing other builds.
                using (new Mutex(true, "EaseTalk_D55656F9-6B20-4CE0-B974-685E7FBF3A5B_77F6C740-6B82-4B23-B82E-F906169B7462", out createNew))
                {
                    //绿色版
                    if (ParentIsLauncher())
                    {
                        try
                        {
                            Log.Error("发现老版智能客服本地物理文件，已帮您删除。但运行该文件的EXE启动方式已失效！请改用EXE： ");
                            
                            MessageBox.Show("您现在运行的EXE启动方式已失效！\n请改用EXE：\nEaseTalk/EaseTalkStartKit.exe");

                            PathEx.OpenParentFolderAndSelectFileOrDir(Path.Combine(PathEx.ParentOfExePath, @"EaseTalk\EaseTalkStartKit.exe"));
                        }
                        catch (Exception ex)
                        {
                            Log.Exception(ex);
                        }

                        // Runs whether or not this process got the mutex; returning then releases
                        // it.
                        Version.ClientUpdater.MaybeUpdate();
                        return;
                    }

                    if (createNew)
                    {
                        // Kills other "EaseTalk" processes that don't hold the mutex. Kill on one
                        // that has already exited throws into the outer catch and aborts startup.
                        CloseExistedProcess();
                        AppLife.Current_Startup();
                        App app = new App();
                        app.InitializeComponent();
                        app.Run(AssistWindow.NotifyIcon.WndNotifyIcon.Inst);
                    }
                    else
                    {
                        MessageBox.Show("该程序已运行!!", "提示");
                        // No App is built on this path, so Current is null and ?. keeps this from
                        // throwing.
                        Application.Current?.Shutdown();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("启动出错：" + ex.Message, "提示");
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// 当前程序是否被启动器启动
        /// </summary>
        private static bool ParentIsLauncher()
        {
            bool res = false;
            try
            {
                // A missing parent or denied access leaves false. ProcessName has no ".exe", and
                // both sides are lowered.
                res = Process.GetCurrentProcess().Parent().ProcessName.ToLower() == "EaseTalkStartKit".ToLower();
            }
            catch (Exception)
            {
            }
            return res;
        }

        private static void CloseExistedProcess()
        {
            //杀死已有的但不是自己的进程
            var processes = Process.GetProcessesByName("EaseTalk");
            var currentProcess = Process.GetCurrentProcess();
            foreach (var p in processes.xSafeForEach())
            {
                //绿色版曾经因为路径问题导致用户有两个运行实例，所以必须判断进程ID如果有冲突则不能误杀自己
                if (p.Id != currentProcess.Id)
                {
                    p.Kill();
                }
            }
        }
    }
}
