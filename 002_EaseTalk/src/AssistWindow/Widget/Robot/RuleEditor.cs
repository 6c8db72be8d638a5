/*
 * Opens the robot rule windows for one seller and owner window, which are fixed when the instance
 * is built. The create and edit methods wrap the caller's close callback: the caller's action runs
 * first, then the matching v1 or v2 rule manager reloads its rules for the account that
 * AccountHelper.GetAccountNameOrCreator resolves from the seller. CreateNewRobotAnswer passes the
 * callback through unchanged, and ShowRobotRuleManager opens the v2 manager.
 */
using EaseTalk.RobotV2.RuleEditor;
using EaseTalkClientServerShare.Entity;
using System;
using System.Windows;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.RobotV2;

namespace EaseTalk.AssistWindow.Widget.Robot
{
    /// <summary>
    /// 编辑器，在此处打开对应的输入窗口
    /// </summary>
    public class RuleEditor
    {
        /// <summary>
        /// The seller is passed as given to every window, and it is also turned into an account
        /// name for the manager refresh.
        /// </summary>
        string _seller;
        Window _owner;

        public RuleEditor(string seller, Window owner)
        {
            this._seller = seller;
            this._owner = owner;
        }

        /// <summary>
        /// v2 2017.12.1 新增（问题级）
        /// </summary>
        /// <param name="q"></param>
        /// <param name="onClosed"></param>
        public void CreateNewRule(string q, Action onClosed = null)
        {
            WndRuleEditorV2.MyShow(q, _seller, _owner, () =>
            {
                // The caller's callback runs before the refresh. For an edit link from
                // LinkCreator, this means the rule is reloaded into its tag before the manager
                // list updates.
                onClosed?.Invoke();
                WndRobotRuleManagerV2.UpdateRules(AccountHelper.GetAccountNameOrCreator(_seller));
            });
        }

        /// <summary>
        /// v1编辑机器人（答案级）
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="onClosed"></param>
        public void EditRuleElement(RobotRuleEntity rule, Action onClosed)
        {
            // The v1 path names its editor and manager windows by full namespace and refreshes the
            // v1 manager, not the v2 one.
            EaseTalk.Robot.Rule.WndRuleEditor.MyShow(rule, _seller, _owner, () =>
            {
                onClosed?.Invoke();
                EaseTalk.Robot.Rule.WndRobotRuleManager.UpdateRules(AccountHelper.GetAccountNameOrCreator(_seller));
            });
        }

        /// <summary>
        /// v2编辑器机器人（答案级）
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="onClosed"></param>
        public void EditRuleElement(RobotRuleEntityV2 rule, Action onClosed)
        {
            WndRuleEditorV2.MyShow(rule, _seller, _owner, () =>
            {
                onClosed?.Invoke();
                WndRobotRuleManagerV2.UpdateRules(AccountHelper.GetAccountNameOrCreator(_seller));
            });
        }

        /// <summary>
        /// 弹窗让用户创建机器人格式的应答
        /// </summary>
        /// <param name="q"></param>
        /// <param name="onClosed"></param>
        public void CreateNewRobotAnswer(string q, Action onClosed)
        {
            // The callback goes to the selector window as is, so no rule manager refresh follows.
            WndRuleSelectorV2.MyShow(q, _seller, _owner, onClosed);
        }

        /// <summary>
        /// 显示机器人规则管理器
        /// </summary>
        public void ShowRobotRuleManager()
        {
            // The second argument is null rather than _owner, so this window does not get the
            // stored owner.
            WndRobotRuleManagerV2.MyShow(_seller, null);
        }
    }

}
