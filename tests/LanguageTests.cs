/*
 * Checks the language choice through Konfigurator's private fields. Each LangComboBox entry must
 * retitle the Transmission tab and give the static rm resource manager a text for every key of the
 * Polish resources. The chosen language must also be stored under the current user's registry key,
 * so that a new window opens in it. The registry value in place before the test is put back
 * afterwards.
 */
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace EVMEMEX.ModulyModbus.Konfigurator.Tests
{
    public class LanguageTests
    {
        // LangComboBox order: Polski, English, Deutsch, Русский, Český.
        static readonly string[] Transmission = { "Transmisja", "Transmission", "Übertragung", "Передача", "Přenos" };

        /// <summary>
        /// BindingFlags.Static is included so that the static rm can be read with a null object.
        /// </summary>
        static T Field<T>(object o, string name) =>
            (T)typeof(Konfigurator).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(o);

        [Fact]
        public void EachLanguageGivesItsTextForEveryKey() => UI.Run(() =>
        {
            // tryParents is false, so the keys come only from the Polish set at the invariant
            // culture, and that set is the full list every language is checked against.
            var keys = new ResourceManager("EVMEMEX.ModulyModbus.Konfigurator.Resources.Lang.polish", typeof(Konfigurator).Assembly)
                .GetResourceSet(CultureInfo.InvariantCulture, true, false).Cast<DictionaryEntry>().Select(e => (string)e.Key).ToList();
            using (var k = new Konfigurator())
            {
                k.CreateControl();
                for (int i = 4; i >= 0; i--)
                {
                    Field<ComboBox>(k, "LangComboBox").SelectedIndex = i;
                    Application.DoEvents();
                    Assert.Equal(Transmission[i], Field<TabPage>(k, "tabPageTransmisja").Text);
                    var rm = Field<ResourceManager>(null, "rm");
                    Assert.All(keys, key => Assert.NotNull(rm.GetString(key)));
                }
            }
        });

        [Fact]
        public void NextWindowStartsInTheChosenLanguage() => UI.Run(() =>
        {
            // Each key is closed after use: under Mono, a key closed by the program ends every other
            // key open on the same path.
            const string path = @"Software\EVMEMEX\Konfigurator Modbus";
            object saved;
            using (var reg = Registry.CurrentUser.CreateSubKey(path))
                saved = reg.GetValue("Language");
            try
            {
                using (var k = new Konfigurator())
                {
                    k.CreateControl();
                    // Index 0 is chosen first so that setting 3 is always a change, even if
                    // Russian was already stored. Setting the index a list already has raises no
                    // SelectedIndexChanged.
                    Field<ComboBox>(k, "LangComboBox").SelectedIndex = 0;
                    Field<ComboBox>(k, "LangComboBox").SelectedIndex = 3;
                }
                using (var k = new Konfigurator())
                {
                    k.CreateControl();
                    Assert.Equal("Русский", Field<ComboBox>(k, "LangComboBox").SelectedItem);
                    Assert.Equal(Transmission[3], Field<TabPage>(k, "tabPageTransmisja").Text);
                }
            }
            finally
            {
                // The earlier value is restored, or removed if there was none. With false,
                // DeleteValue does not throw when the value is missing.
                using (var reg = Registry.CurrentUser.CreateSubKey(path))
                    if (saved != null) reg.SetValue("Language", saved); else reg.DeleteValue("Language", false);
            }
        });
    }
}
