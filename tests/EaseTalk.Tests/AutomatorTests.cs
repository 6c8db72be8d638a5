using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalk.FenraTro.ChatDeskNs.Automators;
using EaseTalk.FenraTro.ChatDeskNs.Automators.DeskAutomators;
using EaseTalk.FenraTro.ChatDeskNs.Automators.QnAccountFinderNs;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// The chat client's account finders: the finder chosen for the client's version, and the
    /// clean-up of the sellers a window gives. Finding windows needs the chat client on Windows.
    /// </summary>
    public class AutomatorTests
    {
        [Fact]
        public void FinderFollowsTheClientVersion()
        {
            Assert.IsType<QnAccountFinderV7_21_00N>(QnAccountFinderFactory.Create(new System.Version(7, 30, 67)));
            Assert.IsType<QnAccountFinderV7_35_80N>(QnAccountFinderFactory.Create(new System.Version(7, 36, 13)));
            Assert.IsType<QnAccountFinderV7_70_02N>(QnAccountFinderFactory.Create(new System.Version(7, 70, 2)));
            Assert.IsType<QnAccountFinderV7_70_06N>(QnAccountFinderFactory.Create(new System.Version(7, 70, 6)));
            Assert.IsType<QnAccountFinderV9_00_00N>(QnAccountFinderFactory.Create(new System.Version(9, 0, 2)));
            // No client running: the newest layout.
            Assert.IsType<QnAccountFinderV9_00_00N>(QnAccountFinderFactory.Create(null));
        }

        [Fact]
        public void DeskAutomatorFollowsTheClientVersionAndTheEnterpriseWindow()
        {
            var desk = new HwndInfo(0, "desk");
            var enterprise = new HwndInfo(0, "enterprise window");
            DeskAutomatorV6_07_00N Create(int major, int minor, int build, HwndInfo ent) =>
                DeskAutomatorFactory.Create(new System.Version(major, minor, build), desk, "AliWorkbench.exe", ent, new ChatDesk("seller"));

            Assert.IsType<DeskAutomatorV6_07_00N>(Create(6, 7, 0, null));
            Assert.IsType<DeskAutomatorV7_21_00N>(Create(7, 30, 0, null));
            Assert.IsType<DeskAutomatorV7_36_13N>(Create(7, 36, 13, null));
            Assert.IsType<DeskAutomatorTaobaoV7_70_00N>(Create(7, 70, 6, null));
            Assert.IsType<DeskAutomatorEnterpriseV7_70_00N>(Create(7, 70, 2, enterprise));
            Assert.IsType<DeskAutomatorEnterpriseV7_70_06N>(Create(7, 70, 6, enterprise));
            // From 9.00 one automator serves personal and enterprise desks.
            Assert.IsType<DeskAutomatorV9_00_00N>(Create(9, 0, 0, enterprise));
            Assert.IsType<DeskAutomatorV9_00_02N>(DeskAutomatorFactory.Create(null, desk, null, null, new ChatDesk("seller")));
        }

        [Fact]
        public void DuplicateSellersKeepTheFirstOfEachName()
        {
            var remove = typeof(QnAccountFinderV7_70_02N).GetMethod("RemoveDuplicateSeller", BindingFlags.NonPublic | BindingFlags.Instance);
            var finder = new QnAccountFinderV7_70_02N();
            var sellers = new List<LoginedSeller>
            {
                new LoginedSeller("A", 1), new LoginedSeller("B", 2), new LoginedSeller("A", 3), new LoginedSeller("C", 4),
            };

            remove.Invoke(finder, new object[] { sellers });

            Assert.Equal(new[] { "A:1", "B:2", "C:4" }, sellers.Select(s => s.Name + ":" + s.SellerHwnd));
            remove.Invoke(finder, new object[] { null });
        }
    }
}
