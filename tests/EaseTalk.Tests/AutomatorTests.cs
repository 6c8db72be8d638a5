using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EaseTalk.FenraTro.ChatDeskNs.Automators;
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
