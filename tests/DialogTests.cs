/*
 * Opens the configuration dialogs of the 4DI, 6TI and 1AI pages by calling each page's private
 * static click handler on one shared window while the module runs live. Before every click a timer
 * is armed that finds the modal dialog, sets its fields and presses button1 or button2. The tests
 * then check the page's static Data value and its state: button1 stores the dialog's value and
 * marks it Changed, while button2 keeps the old value and leaves it Unblocked.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EVMEMEX.ModulyModbus.Konfigurator.Modules;
using Xunit;

namespace EVMEMEX.ModulyModbus.Konfigurator.Tests
{
    // One window for all the dialog tests. Its first look for the module (no module: it pauses)
    // is let run before the tests set Paused.
    public class DialogWindow : IDisposable
    {
        public Konfigurator K;
        public DialogWindow() => UI.Run(() => { K = new Konfigurator(); K.CreateControl(); Application.DoEvents(); });
        public void Dispose() => UI.Run(K.Dispose);
    }

    // The dialogs are opened live (not paused) by the pages' own click handlers; a timer answers
    // them while they are modal.
    public class DialogTests : IClassFixture<DialogWindow>
    {
        readonly Konfigurator window;
        public DialogTests(DialogWindow w) { window = w.K; }

        /// <summary>
        /// A WinForms timer still ticks inside the dialog's own modal message loop, so this is the
        /// way to act on a form while ShowDialog blocks the test. The timer is stopped and disposed
        /// before act runs, so act runs only once, even if act opens another modal form and its
        /// loop keeps pumping.
        /// </summary>
        static void When(Func<Form, bool> which, Action<Form> act)
        {
            var t = new Timer { Interval = 50 };
            t.Tick += (s, e) =>
            {
                // LastOrDefault takes the most recently opened form that matches, so a form opened
                // over the dialog wins over the dialog itself.
                Form f = Application.OpenForms.Cast<Form>().LastOrDefault(which);
                if (f == null) return;
                t.Stop();
                t.Dispose();
                act(f);
            };
            t.Start();
        }

        static Control Find(Control c, string name) => c.Controls.Find(name, true)[0];

        static void Click(Form f, string button) => ((Button)Find(f, button)).PerformClick();

        /// <summary>
        /// The answer is armed first because Invoke does not return until the dialog is closed. The
        /// page's button is passed as sender, and that button's name selects the channel the dialog
        /// edits.
        /// </summary>
        static void Open(Konfigurator k, Type page, string handler, string button, Action<Form> answer)
        {
            When(f => f.Modal, answer);
            page.GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { Find(k, button), EventArgs.Empty });
        }

        /// <summary>
        /// Paused is set back in finally so that the next test starts paused even when an assertion
        /// fails.
        /// </summary>
        void Live(Action<Konfigurator> test) => UI.Run(() =>
        {
            ModbusModule.Paused = false;
            try { test(window); }
            finally { ModbusModule.Paused = true; }
        });

        [Fact]
        public void CounterConfigurationOkAndCancel() => Live(k =>
        {
            MOD4DI.Data.CounterCfg[0] = 5;
            Open(k, typeof(MOD4DI), "B_Click", "MOD4DIck0", f =>
            {
                ((CheckBox)Find(f, "ExternalClock")).Checked = true;
                Click(f, "button1");
            });
            // Ticking ExternalClock on channel 0 adds 0x100 to the 5 set before: 5 | 0x100 =
            // 0x105.
            Assert.Equal(0x105, MOD4DI.Data.CounterCfg[0]);
            Assert.Equal(FieldStatus.Changed, MOD4DI.Data.CounterCfgState[0]);

            MOD4DI.Data.CounterCfg[1] = 5;
            Open(k, typeof(MOD4DI), "B_Click", "MOD4DIck1", f =>
            {
                // Channel 1's dialog has no ExternalClock box, and Cancel drops the typed 7.
                Assert.Empty(f.Controls.Find("ExternalClock", true));
                Find(f, "CounterCfg").Text = "7";
                Click(f, "button2");
            });
            Assert.Equal(5, MOD4DI.Data.CounterCfg[1]);
            Assert.Equal(FieldStatus.Unblocked, MOD4DI.Data.CounterCfgState[1]);
        });

        [Fact]
        public void CounterConfigurationRefusesValueNotUInt16() => Live(k =>
        {
            MOD4DI.Data.CounterCfg[2] = 5;
            bool stayedOpen = false;
            Open(k, typeof(MOD4DI), "B_Click", "MOD4DIck2", f =>
            {
                // 70000 is above 65535, the largest UInt16. The closer for the message that
                // follows is armed before OK, because the click blocks until that message is
                // closed.
                Find(f, "CounterCfg").Text = "70000";
                When(m => m != f, m => m.Close());
                Click(f, "button1");
                stayedOpen = f.Visible && f.DialogResult == DialogResult.None;
                Click(f, "button2");
            });
            Assert.True(stayedOpen);
            Assert.Equal(5, MOD4DI.Data.CounterCfg[2]);
        });

        [Fact]
        public void TEAConfigurationOkAndCancel() => Live(k =>
        {
            MOD6TI.Data.ALARMOUT_CFG[1] = 0x01;
            Open(k, typeof(MOD6TI), "btn_Click", "MOD6TI_ALARMOUT_CFG1", f =>
            {
                // The 6TI alarm dialog shows six channel boxes, one per bit of ALARMOUT_CFG.
                Assert.Equal(6, Find(f, "tlp").Controls.Count);
                ((CheckBox)Find(f, "Channel0")).Checked = false;
                ((CheckBox)Find(f, "Channel5")).Checked = true;
                Click(f, "button1");
            });
            // Unticking Channel0 (bit 0, 0x01) and ticking Channel5 (bit 5) leaves 0x20.
            Assert.Equal(0x20, MOD6TI.Data.ALARMOUT_CFG[1]);
            Assert.Equal(FieldStatus.Changed, MOD6TI.Data.ALARMOUT_CFG_State[1]);

            Open(k, typeof(MOD6TI), "btn_Click", "MOD6TI_ALARMOUT_CFG1", f =>
            {
                ((CheckBox)Find(f, "Channel1")).Checked = true;
                Click(f, "button2");
            });
            Assert.Equal(0x20, MOD6TI.Data.ALARMOUT_CFG[1]);
            Assert.Equal(FieldStatus.Unblocked, MOD6TI.Data.ALARMOUT_CFG_State[1]);
        });

        [Fact]
        public void AIAConfigurationOkAndCancel() => Live(k =>
        {
            MOD1AI.Data.ALARMOUT_CFG = 0;
            Open(k, typeof(MOD1AI), "Btn_Click", "MOD1AI_ALARMOUT_CFG0", f =>
            {
                // The 1AI alarm dialog has two channel boxes, so ticking Channel1 gives 2.
                Assert.Equal(2, Find(f, "tlp").Controls.Count);
                ((CheckBox)Find(f, "Channel1")).Checked = true;
                Click(f, "button1");
            });
            Assert.Equal(2, MOD1AI.Data.ALARMOUT_CFG);
            Assert.Equal(FieldStatus.Changed, MOD1AI.Data.ALARMOUT_CFG_State);

            Open(k, typeof(MOD1AI), "Btn_Click", "MOD1AI_ALARMOUT_CFG0", f =>
            {
                ((CheckBox)Find(f, "Channel0")).Checked = true;
                Click(f, "button2");
            });
            Assert.Equal(2, MOD1AI.Data.ALARMOUT_CFG);
            Assert.Equal(FieldStatus.Unblocked, MOD1AI.Data.ALARMOUT_CFG_State);
        });
    }
}
