/*
 * Both tests run on the window's thread through UI.Run. The first shows a Konfigurator with no
 * module present and checks that closing it disposes it. The second picks two families in the
 * device combo and checks that only the last one's page remains, alongside Info and Transmisja,
 * and that this page is the one shown.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace EVMEMEX.ModulyModbus.Konfigurator.Tests
{
    public class StartTests
    {
        [Fact]
        public void WindowShowsAndClosesWithNoDevice() => UI.Run(() =>
        {
            var k = new Konfigurator();
            k.Show();
            Application.DoEvents();
            Assert.True(k.Visible);
            // Closing a form opened with Show, not ShowDialog, disposes it, which the next
            // assertion relies on.
            k.Close();
            Assert.True(k.IsDisposed);
        });

        [Fact]
        public void ChoosingAFamilyLeavesOnlyItsPage() => UI.Run(() =>
        {
            using (var k = new Konfigurator())
            {
                k.Show();
                Application.DoEvents();
                var combo = (ComboBox)k.Controls.Find("currentDeviceCombo", true)[0];
                var tabs = (TabControl)k.Controls.Find("tabControl1", true)[0];
                combo.SelectedIndex = 3;
                // Because a different family was picked first, the assertion also shows that the
                // earlier family's page is not left behind.
                combo.SelectedIndex = 17;
                Application.DoEvents();
                Assert.Equal(new[] { "tabPageMODETH", "tabPageInfo", "tabPageTransmisja" },
                    tabs.TabPages.Cast<TabPage>().Select(p => p.Name));
                Assert.Equal("tabPageMODETH", tabs.SelectedTab.Name);
                Assert.True(tabs.SelectedTab.Visible);
            }
        });
    }
}
