/*
 * Sets the text shown across the configurator window (title, tab headers, group boxes, labels,
 * buttons, combo box entries and tooltips) to the strings _ returns for fixed keys. It does this
 * in one pass, tab by tab. Nested controls are reached either by name through each container's
 * Controls collection or by a recursive Controls.Find. Combo boxes are emptied and refilled but
 * keep their selected position. Two table panels on the transmission tab are re-centred in their
 * parents, and the pass ends by calling ShowUSBStatus.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Timer = System.Threading.Timer;

namespace EVMEMEX.ModulyModbus.Konfigurator
{
	public partial class Konfigurator : Form 
	{
		/// <summary>
		/// Writes control properties directly, so it must run on the thread that created the form's
		/// controls. Every combo box is rebuilt from scratch, so calling it again does not pile up
		/// duplicate entries. If any looked-up name is missing, the method throws partway: captions
		/// set before that point keep their new text and those after keep the old.
		/// </summary>
		private void ChangeLanguage() {
			this.Text = _("PROGRAM_NAME");

			// Tab headers come first; each tab page's Text is what its header displays.
			tabPageTransmisja.Text = _("TAB_TRANSMISION");
			tabPageMOD16DI.Text = _("TAB_16DI");
			tabPageMOD16DO.Text = _("TAB_16DO");
			tabPageMOD16RO.Text = _("TAB_16RO");
			tabPageMOD6RO.Text = _("TAB_6RO");
			tabPageMOD6TI.Text = _("TAB_6TI");
			tabPageMOD8AI2DO.Text = _("TAB_8AI2DO");
			tabPageMOD8AO.Text = _("TAB_8AO");
			tabPageMOD8DI8DO.Text = _("TAB_8DI8DO");
			tabPageMOD8DI8RO.Text = _("TAB_8DI8RO");
			tabPageMOD8TO.Text = _("TAB_8TO");
			tabPageMOD4DI.Text = _("TAB_4DI");
			tabPageMOD4DO.Text = _("TAB_4DO");
			tabPageMOD2I2O.Text = _("TAB_2I2O");
			tabPageMOD1AI.Text = _("TAB_1AI");
			tabPageMOD1AO.Text = _("TAB_1AO");
			tabPageMOD1TI1DO.Text = _("TAB_1TI1DO");
			tabPageMODETH.Text = _("TAB_ETH");
			tabPageInfo.Text = _("TAB_INFO");

			label38.Text = _("LANGUAGE");

			//info TAB
			label34.Text = _("SW_VERSION");
			label13.Text = _("CON_STATUS");
			label14.Text = _("DEV_TYPE");
			label16.Text = _("FW_VERSION");
			label12.Text = _("MANUFACTURER");
			button1.Text = _("UPGRADE_BTN");
			button2.Text = _("GET_FIRMWARE");

			//transmisja TAB
			groupBox4.Text = _("TR_CONF");
			label25.Text = _("ADDR_SOURCE");
			label2.Text = _("ADDR");
			label3.Text = _("BAUDRATE");
			label4.Text = _("PARITY");
			label5.Text = _("STOP_BITS");
			label33.Text = _("DATA_BITS");
			label6.Text = _("RESPONSE_DELAY");
			label10.Text = _("MODBUS_MODE");
			radioButton1.Text = _("SWITCHES");
			radioButton2.Text = _("PROGRAM");
			// Items.Clear resets SelectedIndex to -1, so the position is saved first and restored
			// once the list is rebuilt. The five entries are re-added in the same order, so index
			// 2 still means the third entry. If nothing was selected, -1 is saved, and restoring
			// -1 leaves the box blank.
			int parityIndex = parityCmb.SelectedIndex;
			parityCmb.Items.Clear();
			parityCmb.Items.Add(_("PARITY_NONE"));
			parityCmb.Items.Add(_("PARITY_ODD"));
			parityCmb.Items.Add(_("PARITY_EVEN"));
			parityCmb.Items.Add(_("PARITY_ALWAYS1"));
			parityCmb.Items.Add(_("PARITY_ALWAYS0"));
			// The saved index must be -1 or below the new item count (five here), or the setter
			// throws ArgumentOutOfRangeException. Moving from -1 back to a real index raises
			// SelectedIndexChanged.
			parityCmb.SelectedIndex = parityIndex;
			// Centres the panel in its parent's client area using the sizes it has at this point,
			// after the labels above have their new text. Integer division applies: a client width
			// of 600 and a panel width of 401 give Left = 199 / 2 = 99. A panel wider than the
			// client area gets a negative offset and overhangs both sides equally.
			transTLP.Left = (transTLP.Parent.ClientRectangle.Width - transTLP.Width) / 2;
			transTLP.Top = (transTLP.Parent.ClientRectangle.Height - transTLP.Height) / 2;
			groupBox5.Text = _("FRAMES_STAT");
			label26.Text = _("FRAMES_REC");
			label27.Text = _("FRAMES_REC_ERROR");
			label28.Text = _("FRAMES_TRANS");
			// Same centring for the statistics panel, done after its three headings are set.
			statsTLP.Left = (statsTLP.Parent.ClientRectangle.Width - statsTLP.Width) / 2;
			statsTLP.Top = (statsTLP.Parent.ClientRectangle.Height - statsTLP.Height) / 2;

			//I/O tabs
			//EVMEMEX-8DI8DO TAB
			groupBox1.Controls["tlpi"].Controls["INPUTFILTER"].Text = _("FILTER");
			groupBox1.Text = _("CONF_INPUTS_COUNTERS");
			groupBox1.Controls["tlpi"].Controls["label20"].Text = _("INPUTS_STATUS");
			groupBox1.Controls["tlp"].Controls["label19"].Text = _("COUNTER_VALUE");
			groupBox1.Controls["tlp"].Controls["label18"].Text = _("CAPTURED_VALUE");
			groupBox1.Controls["tlp"].Controls["label15"].Text = _("CAPTURE");
			groupBox1.Controls["tlp"].Controls["label24"].Text = _("STATUS");
			groupBox1.Controls["tlp"].Controls["label17"].Text = _("COUNTER_CONF");
			// One configure control and one counter caption per input, named with the index as a
			// hexadecimal digit. For i below 8 that matches decimal, giving suffixes 0 to 7.
			for (int i = 0; i < 8; i++) {
				groupBox1.Controls["tlp"].Controls[String.Format("MOD8DI8DOck{0:X}", i)].Text = _("CONFIGURE");
				// The string from _("COUNTER") is itself used as the format, with the 1-based
				// counter number as argument {0}: i = 0 fills in 1 and i = 7 fills in 8. A string
				// with other placeholders or unbalanced braces makes String.Format throw
				// FormatException; one without {0} simply leaves the number out.
				groupBox1.Controls["tlp"].Controls[String.Format("MOD8DI8DOcl{0:X}", i)].Text = String.Format(_("COUNTER"), i + 1);
			}
			groupBox3.Text = _("CONF_OUTPUTS");
			groupBox3.Controls["tlpOutputs"].Controls["label22"].Text = _("DEF_OUTPUTS");
			groupBox3.Controls["tlpOutputs"].Controls["label21"].Text = _("OUTPUTS_STATUS");
			groupBox3.Controls["tlpOutputs"].Controls["label29"].Text = _("WATCHDOG");

			//EVMEMEX-8DI8RO TAB
			groupBox7.Controls["tlpi"].Controls["INPUTFILTER"].Text = _("FILTER");
			groupBox7.Text = _("CONF_INPUTS_COUNTERS");
			groupBox7.Controls["tlpi"].Controls["label20"].Text = _("INPUTS_STATUS");
			groupBox7.Controls["tlp"].Controls["label19"].Text = _("COUNTER_VALUE") ;
			groupBox7.Controls["tlp"].Controls["label18"].Text = _("CAPTURED_VALUE");
			groupBox7.Controls["tlp"].Controls["label15"].Text = _("CAPTURE");
			groupBox7.Controls["tlp"].Controls["label24"].Text = _("STATUS");
			groupBox7.Controls["tlp"].Controls["label17"].Text = _("COUNTER_CONF");
			for (int i = 0; i < 8; i++) {
				groupBox7.Controls["tlp"].Controls[String.Format("MOD8DI8ROck{0:X}", i)].Text = _("CONFIGURE");
				groupBox7.Controls["tlp"].Controls[String.Format("MOD8DI8ROcl{0:X}", i)].Text = String.Format(_("COUNTER"), i + 1);
			}
			groupBox8.Text = _("CONF_OUTPUTS");
			groupBox8.Controls["tlpOutputs"].Controls["label22"].Text = _("DEF_OUTPUTS");
			groupBox8.Controls["tlpOutputs"].Controls["label21"].Text = _("OUTPUTS_STATUS");
			groupBox8.Controls["tlpOutputs"].Controls["label29"].Text = _("WATCHDOG");

			//EVMEMEX-6RO TAB
			groupBox6RO.Text = _("CONF_OUTPUTS");
			// Name lookup ignores case, so "Label31" finds a child named label31 or Label31 alike.
			groupBox6RO.Controls["tlpOutputs"].Controls["Label31"].Text = _("DEF_OUTPUTS");
			groupBox6RO.Controls["tlpOutputs"].Controls["label32"].Text = _("OUTPUTS_STATUS");
			groupBox6RO.Controls["tlpOutputs"].Controls["label30"].Text = _("WATCHDOG");

			//EVMEMEX-8TO TAB
			groupBox8TO.Text = _("CONF_OUTPUTS");
			groupBox8TO.Controls["tlpOutputs"].Controls["label36"].Text = _("DEF_OUTPUTS");
			groupBox8TO.Controls["tlpOutputs"].Controls["label37"].Text = _("OUTPUTS_STATUS");
			groupBox8TO.Controls["tlpOutputs"].Controls["label35"].Text = _("WATCHDOG");
			// A second table panel in the same group box holds the PWM column headings.
			groupBox8TO.Controls["tlpOutputsPWM"].Controls["label47"].Text = _("OUTPUT");
			groupBox8TO.Controls["tlpOutputsPWM"].Controls["label46"].Text = _("PWM_ACTIVE");
			groupBox8TO.Controls["tlpOutputsPWM"].Controls["label45"].Text = _("PWM_PERIOD");
			groupBox8TO.Controls["tlpOutputsPWM"].Controls["label44"].Text = _("PWM_DUTY");
			groupBox8TO.Controls["tlpOutputsPWM"].Controls["label43"].Text = _("PWM_DEFAULT_DUTY");

			//EVMEMEX-16DI TAB
			groupBox16DI.Text = _("CONF_INPUTS_COUNTERS");
			groupBox16DI.Controls["tlpi"].Controls["INPUTFILTER"].Text = _("FILTER");
			groupBox16DI.Controls["tlpi"].Controls["label1"].Text = _("INPUTS_STATUS");
			groupBox16DI.Controls["tlp"].Controls["label7"].Text = _("COUNTER_VALUE");
			groupBox16DI.Controls["tlp"].Controls["label8"].Text = _("CAPTURED_VALUE");
			groupBox16DI.Controls["tlp"].Controls["label11"].Text = _("CAPTURE");
			groupBox16DI.Controls["tlp"].Controls["label23"].Text = _("STATUS");
			groupBox16DI.Controls["tlp"].Controls["label9"].Text = _("COUNTER_CONF");
			// Sixteen inputs: the {0:X} format yields suffixes 0–9 and then A–F. So i = 10 looks
			// for MOD16DIckA and i = 15 for MOD16DIckF, and the controls must be named with those
			// hex digits.
			for (int i = 0; i < 16; i++) {
				groupBox16DI.Controls["tlp"].Controls[String.Format("MOD16DIck{0:X}", i)].Text = _("CONFIGURE");
				groupBox16DI.Controls["tlp"].Controls[String.Format("MOD16DIcl{0:X}", i)].Text = String.Format(_("COUNTER"), i + 1);
			}

			//EVMEMEX-16DO TAB
			groupBox16DO.Text = _("CONF_OUTPUTS");
			// These label7, label8 and label1 are children of this tab's tlpOutputs, not the
			// same-named labels on the 16DI tab. Which heading each one shows is set only by these
			// assignments.
			groupBox16DO.Controls["tlpOutputs"].Controls["label7"].Text = _("DEF_OUTPUTS");
			groupBox16DO.Controls["tlpOutputs"].Controls["label8"].Text = _("OUTPUTS_STATUS");
			groupBox16DO.Controls["tlpOutputs"].Controls["label1"].Text = _("WATCHDOG");

			//EVMEMEX-16RO TAB
			groupBox16RO.Text = _("CONF_OUTPUTS");
			groupBox16RO.Controls["tlpOutputs"].Controls["label18"].Text = _("DEF_OUTPUTS");
			groupBox16RO.Controls["tlpOutputs"].Controls["label19"].Text = _("OUTPUTS_STATUS");
			groupBox16RO.Controls["tlpOutputs"].Controls["label17"].Text = _("WATCHDOG");

			//EVMEMEX-6TI TAB
			for (int i = 0; i < 6; i++) {
				groupBox6TI.Controls["tlp"].Controls[String.Format("MOD6TIcbI{0:X}", i)].Text = String.Format(_("CHANNEL"), i + 1);
				groupBox6TI.Controls["tlp"].Controls[String.Format("MOD6TIcfg{0:X}", i)].Text = _("CONFIGURE");
			}
			groupBox6TI.Controls["tlp"].Controls[String.Format("MOD6TIProbeState")].Text = _("PROBE_STATUS");
			groupBox6TI.Controls["tlp"].Controls[String.Format("MOD6TIRegValue")].Text = _("REGISTER_VALUE");
			groupBox6TI.Controls["tlp"].Controls[String.Format("MOD6TIValue")].Text = _("VALUE");
			groupBox6TI.Controls["tlp"].Controls[String.Format("MOD6TIAlarmVal")].Text = _("ALARM_LEVEL");
			groupBox6TI.Controls["tlp"].Controls[String.Format("MOD6TIAlarmValMin")].Text = _("MIN");
			groupBox6TI.Controls["tlp"].Controls[String.Format("MOD6TIAlarmValMax")].Text = _("MAX");
			groupBox6TI.Controls["tlp"].Controls[String.Format("MOD6TIRememberAlarm")].Text = _("REMEMBER_ALARM");
			groupBox6TI.Controls["tlp"].Controls[String.Format("MOD6TIAlarmState")].Text = _("ALARM_STATUS");
			// Controls.Find with true searches all descendants, not only direct children, and
			// returns an array. [0] takes the first match and throws IndexOutOfRangeException when
			// nothing matched. This reaches deeply nested labels without spelling out their
			// container path.
			groupBox6TI.Controls.Find("MOD6TICJCTEMPLbl", true)[0].Text = _("JUNCTION_TEMP");
			groupBox6TI.Controls.Find("MOD6TICURRENTLbl", true)[0].Text = _("MEAS_CUR");
			groupBox6TI.Controls.Find("MOD6TICJCLbl", true)[0].Text = _("CONST_JUNCTION_TEMP");
			groupBox6TI.Controls.Find("MOC6TICJCOffsetLbl", true)[0].Text = _("JUNCTION_TEMP_OFFSET");
			groupBox6TI.Controls.Find("MOD6TIFilterLbL", true)[0].Text = _("FILTERING");
			// Because the search is recursive, if more than one descendant were named gb, only the
			// first one found would get this caption.
			groupBox6TI.Controls.Find("gb", true)[0].Text = _("ALARM_OUTPUTS_SETTINGS");
			groupBox6TI.Controls.Find("MOD6TI_ALARMOUT_CFG0", true)[0].Text = _("CONFIGURE");
			groupBox6TI.Controls.Find("MOD6TI_ALARMOUT_CFG1", true)[0].Text = _("CONFIGURE");
			groupBox6TI.Controls.Find("MOD6TIAlarmValueLbl", true)[0].Text = _("CURRENT_VALUE");
			groupBox6TI.Controls.Find("MOD6TIAlarmTempValueLbl", true)[0].Text = _("ALARM_LEVEL_VALUE");
			groupBox6TI.Controls.Find("MOD6TIAlarmHistereza", true)[0].Text = _("HYSTERESIS");
			groupBox6TI.Controls.Find("MOD6TIAlarmStatus", true)[0].Text = _("ALARM_STATUS");

			//EVMEMEX-8AI2DO TAB
			for (int i = 0; i < 8; i++) {
				groupBox8AI2DO.Controls["tlp"].Controls[String.Format("MOD8AI2DOcbI{0:X}", i)].Text = String.Format(_("CHANNEL"), i + 1);
				// as ComboBox yields null if the named control is not a ComboBox, and the next
				// member access then throws. The restore needs the saved index to be -1 or 0 to 7.
				// For example, a channel showing AIN_4_20 saves 5 and shows the new AIN_4_20 text
				// at index 5 afterwards.
				int indexcfg = (groupBox8AI2DO.Controls["tlp"].Controls[String.Format("MOD8AI2DOcfg{0}", i)] as ComboBox).SelectedIndex;
				(groupBox8AI2DO.Controls["tlp"].Controls[String.Format("MOD8AI2DOcfg{0}", i)] as ComboBox).Items.Clear();
				(groupBox8AI2DO.Controls["tlp"].Controls[String.Format("MOD8AI2DOcfg{0}", i)] as ComboBox).Items.Add(_("OFF"));
				(groupBox8AI2DO.Controls["tlp"].Controls[String.Format("MOD8AI2DOcfg{0}", i)] as ComboBox).Items.Add(_("AIN_0_10"));
				(groupBox8AI2DO.Controls["tlp"].Controls[String.Format("MOD8AI2DOcfg{0}", i)] as ComboBox).Items.Add(_("AIN_-10_10"));
				(groupBox8AI2DO.Controls["tlp"].Controls[String.Format("MOD8AI2DOcfg{0}", i)] as ComboBox).Items.Add(_("AIN_0_1"));
				(groupBox8AI2DO.Controls["tlp"].Controls[String.Format("MOD8AI2DOcfg{0}", i)] as ComboBox).Items.Add(_("AIN_-1_1"));
				(groupBox8AI2DO.Controls["tlp"].Controls[String.Format("MOD8AI2DOcfg{0}", i)] as ComboBox).Items.Add(_("AIN_4_20"));
				(groupBox8AI2DO.Controls["tlp"].Controls[String.Format("MOD8AI2DOcfg{0}", i)] as ComboBox).Items.Add(_("AIN_0_20"));
				(groupBox8AI2DO.Controls["tlp"].Controls[String.Format("MOD8AI2DOcfg{0}", i)] as ComboBox).Items.Add(_("AIN_-20_20"));
				(groupBox8AI2DO.Controls["tlp"].Controls[String.Format("MOD8AI2DOcfg{0}", i)] as ComboBox).SelectedIndex = indexcfg;
			}
			// Column headings sit directly in tlp under names that begin with a digit; the indexer
			// matches them as plain strings.
			groupBox8AI2DO.Controls["tlp"].Controls["8AI2DOInputStatusLabel"].Text = _("INPUT_STATUS");
			groupBox8AI2DO.Controls["tlp"].Controls["8AI2DOInputModeLabel"].Text = _("INPUT_MODE");
			groupBox8AI2DO.Controls["tlp"].Controls["8AI2DORegValueLabel"].Text = _("REGISTER_VALUE");
			groupBox8AI2DO.Controls["tlp"].Controls["8AI2DOValueLabel"].Text = _("VALUE");
			groupBox8AI2DO.Controls["tlp"].Controls["8AI2DOAlarmLevelLabel"].Text = _("ALARM_LEVEL");
			groupBox8AI2DO.Controls["tlp"].Controls["8AI2DOAlarmLevelMin"].Text = _("MIN");
			groupBox8AI2DO.Controls["tlp"].Controls["8AI2DOAlarmLevelMax"].Text = _("MAX");
			groupBox8AI2DO.Controls["tlp"].Controls["8AI2DORememberAlarmLabel"].Text = _("REMEMBER_ALARM");
			groupBox8AI2DO.Controls["tlp"].Controls["8AI2DOAlarmStatusLabel"].Text = _("ALARM_STATUS");
			// Controls[1] picks tlpm's second child by position, not by name. The filtering label
			// is found only while that child stays at index 1 in tlpm's collection; adding or
			// reordering tlpm's children changes which control this reaches.
			groupBox8AI2DO.Controls["tlpm"].Controls[1].Controls["MOD8AI2DOFilteringLbl"].Text = _("FILTERING");
			// The alarm-output group box and its table are reached by the explicit path gb →
			// MOD8AI2DO_ALARM_TABLE rather than by recursive search, so both names must stay
			// direct children along that path.
			groupBox8AI2DO.Controls["tlpm"].Controls["gb"].Text = _("ALARM_OUTPUTS_SETTINGS");
			groupBox8AI2DO.Controls["tlpm"].Controls["gb"].Controls["MOD8AI2DO_ALARM_TABLE"].Controls["MOD8AI2DO_ALARMOUT_CFG0"].Text = _("CONFIGURE");
			groupBox8AI2DO.Controls["tlpm"].Controls["gb"].Controls["MOD8AI2DO_ALARM_TABLE"].Controls["MOD8AI2DO_ALARMOUT_CFG1"].Text = _("CONFIGURE");
			groupBox8AI2DO.Controls["tlpm"].Controls["gb"].Controls["MOD8AI2DO_ALARM_TABLE"].Controls["MOD8AI2DOAlarmValueLbl"].Text = _("CURRENT_VALUE");
			groupBox8AI2DO.Controls["tlpm"].Controls["gb"].Controls["MOD8AI2DO_ALARM_TABLE"].Controls["MOD8AI2DOAlarmTempValueLbl"].Text = _("ALARM_LEVEL_VALUE");
			groupBox8AI2DO.Controls["tlpm"].Controls["gb"].Controls["MOD8AI2DO_ALARM_TABLE"].Controls["MOD8AI2DOAlarmHistereza"].Text = _("HYSTERESIS");
			groupBox8AI2DO.Controls["tlpm"].Controls["gb"].Controls["MOD8AI2DO_ALARM_TABLE"].Controls["MOD8AI2DOAlarmStatus"].Text = _("ALARM_STATUS");

			//EVMEMEX-8AO TAB
			groupBox8AO.Controls["tlp"].Controls["MOD8AOOutMode"].Text = _("OUTPUT_MODE");
			groupBox8AO.Controls["tlp"].Controls["MOD8AORegValue"].Text = _("REGISTER_VALUE");
			groupBox8AO.Controls["tlp"].Controls["MOD8AOValue"].Text = _("VALUE");
			groupBox8AO.Controls["tlp"].Controls["MOD8AODefValueReg"].Text = _("DEF_VALUE");
			groupBox8AO.Controls["tlp"].Controls["MOD8AODefValue"].Text = _("DEF_VALUE");
			groupBox8AO.Controls["WATCHDOG"].Text = _("WATCHDOG");
			// Eight output channels. Each mode combo box gets OFF plus three output ranges, four
			// entries in all, so a restored index must be -1 or 0 to 3.
			for (int i = 0; i < 8; i++) {
				groupBox8AO.Controls["tlp"].Controls[String.Format("MOD8AOcbI{0:X}", i)].Text = String.Format(_("CHANNEL"), i + 1);
				int indexcfg = (groupBox8AO.Controls["tlp"].Controls[String.Format("MOD8AOcfg{0}", i)] as ComboBox).SelectedIndex;
				(groupBox8AO.Controls["tlp"].Controls[String.Format("MOD8AOcfg{0}", i)] as ComboBox).Items.Clear();
				(groupBox8AO.Controls["tlp"].Controls[String.Format("MOD8AOcfg{0}", i)] as ComboBox).Items.Add(_("OFF"));
				(groupBox8AO.Controls["tlp"].Controls[String.Format("MOD8AOcfg{0}", i)] as ComboBox).Items.Add(_("AO_0_10"));
				(groupBox8AO.Controls["tlp"].Controls[String.Format("MOD8AOcfg{0}", i)] as ComboBox).Items.Add(_("AO_0_20"));
				(groupBox8AO.Controls["tlp"].Controls[String.Format("MOD8AOcfg{0}", i)] as ComboBox).Items.Add(_("AO_4_20"));
				(groupBox8AO.Controls["tlp"].Controls[String.Format("MOD8AOcfg{0}", i)] as ComboBox).SelectedIndex = indexcfg;
			}

			//EVMEMEX-4DI TAB
			groupBox4DI.Text = _("CONF_INPUTS_COUNTERS");
			groupBox4DI.Controls["tlpi"].Controls["INPUTFILTER"].Text = _("FILTER");
			groupBox4DI.Controls["tlpi"].Controls["label1"].Text = _("INPUTS_STATUS");
			groupBox4DI.Controls["tlp"].Controls["label7"].Text = _("COUNTER_VALUE");
			groupBox4DI.Controls["tlp"].Controls["label8"].Text = _("CAPTURED_VALUE");
			groupBox4DI.Controls["tlp"].Controls["label11"].Text = _("CAPTURE");
			groupBox4DI.Controls["tlp"].Controls["label23"].Text = _("STATUS");
			groupBox4DI.Controls["tlp"].Controls["label9"].Text = _("COUNTER_CONF");
			// Four counters, suffixes 0 to 3 and captions numbered 1 to 4.
			for (int i = 0; i < 4; i++) {
				groupBox4DI.Controls["tlp"].Controls[String.Format("MOD4DIck{0:X}", i)].Text = _("CONFIGURE");
				groupBox4DI.Controls["tlp"].Controls[String.Format("MOD4DIcl{0:X}", i)].Text = String.Format(_("COUNTER"), (i + 1));
			}

			//EVMEMEX-4DO TAB
			groupBox4DO.Text = _("CONF_OUTPUTS");
			// This tab's headings are named by role rather than labelN, and are still direct
			// children of tlpOutputs.
			groupBox4DO.Controls["tlpOutputs"].Controls["MOD4DOOutsLbl"].Text = _("OUTPUTS_STATUS");
			groupBox4DO.Controls["tlpOutputs"].Controls["MOD4DODefOutsLbl"].Text = _("DEF_OUTPUTS");
			groupBox4DO.Controls["tlpOutputs"].Controls["MOD4DOWatchdogLbl"].Text = _("WATCHDOG");
			//EVMEMEX-1TI1DO TAB
			groupBox1TI1DO.Controls.Find("MOD1TI1DOcbI0", true)[0].Text = String.Format(_("CHANNEL"), 1);
			groupBox1TI1DO.Controls.Find("MOD1TI1DOcfg0", true)[0].Text = _("CONFIGURE");
			groupBox1TI1DO.Controls.Find("MOD1TI1DOProbeState", true)[0].Text = _("PROBE_STATUS");
			groupBox1TI1DO.Controls.Find("MOD1TI1DORegValue", true)[0].Text = _("REGISTER_VALUE");
			groupBox1TI1DO.Controls.Find("MOD1TI1DOValue", true)[0].Text = _("VALUE");
			groupBox1TI1DO.Controls.Find("MOD1TI1DOAlarmVal", true)[0].Text = _("ALARM_LEVEL");
			groupBox1TI1DO.Controls.Find("MOD1TI1DOAlarmValMin", true)[0].Text = _("MIN");
			groupBox1TI1DO.Controls.Find("MOD1TI1DOAlarmValMax", true)[0].Text = _("MAX");
			groupBox1TI1DO.Controls.Find("MOD1TI1DORememberAlarm", true)[0].Text = _("REMEMBER_ALARM");
			groupBox1TI1DO.Controls.Find("MOD1TI1DOAlarmState", true)[0].Text = _("ALARM_STATUS");
			groupBox1TI1DO.Controls.Find("MOD1TI1DOCJCTEMPLbl", true)[0].Text = _("JUNCTION_TEMP");
			groupBox1TI1DO.Controls.Find("MOD1TI1DOCURRENTLbl", true)[0].Text = _("MEAS_CUR");
			groupBox1TI1DO.Controls.Find("MOD1TI1DOCJCLbl", true)[0].Text = _("CONST_JUNCTION_TEMP");
			groupBox1TI1DO.Controls.Find("MOC1TI1DOCJCOffsetLbl", true)[0].Text = _("JUNCTION_TEMP_OFFSET");
			groupBox1TI1DO.Controls.Find("MOD1TI1DOFilterLbL", true)[0].Text = _("FILTERING");
			groupBox1TI1DO.Controls.Find("MOD1TI1DOAlarmGB", true)[0].Text = _("ALARM_OUTPUT_SETTINGS");
			groupBox1TI1DO.Controls.Find("MOD1TI1DO_ALARMOUT_CFG0", true)[0].Text = _("CONFIGURE");
			groupBox1TI1DO.Controls.Find("MOD1TI1DOAlarmTempValueLbl", true)[0].Text = _("ALARM_LEVEL_VALUE");
			groupBox1TI1DO.Controls.Find("MOD1TI1DOAlarmHistereza", true)[0].Text = _("HYSTERESIS");
			groupBox1TI1DO.Controls.Find("MOD1TI1DOAlarmStatus", true)[0].Text = _("ALARM_STATUS");

			//EVMEMEX-2I2O TAB
			groupBox6.Text = _("CONF_INPUTS_COUNTERS");
			groupBox6.Controls["tlpi"].Controls["INPUTFILTER"].Text = _("FILTER");
			groupBox6.Controls["tlpi"].Controls["label20"].Text = _("INPUTS_STATUS");
			groupBox6.Controls["tlp"].Controls["label19"].Text = _("COUNTER_VALUE");
			groupBox6.Controls["tlp"].Controls["label18"].Text = _("CAPTURED_VALUE");
			groupBox6.Controls["tlp"].Controls["label15"].Text = _("CAPTURE");
			groupBox6.Controls["tlp"].Controls["label24"].Text = _("STATUS");
			groupBox6.Controls["tlp"].Controls["label17"].Text = _("COUNTER_CONF");
			// Two counters, captions numbered 1 and 2.
			for (int i = 0; i < 2; i++) {
				groupBox6.Controls["tlp"].Controls[String.Format("MOD2I2Ock{0:X}", i)].Text = _("CONFIGURE");
				groupBox6.Controls["tlp"].Controls[String.Format("MOD2I2Ocl{0:X}", i)].Text = String.Format(_("COUNTER"), (i + 1));
			}
			groupBox2.Text = _("CONF_OUTPUTS");
			groupBox2.Controls["tlpOutputs"].Controls["label11"].Text = _("DEF_OUTPUTS");
			groupBox2.Controls["tlpOutputs"].Controls["label15"].Text = _("OUTPUTS_STATUS");
			groupBox2.Controls["tlpOutputs"].Controls["label9"].Text = _("WATCHDOG");

			//EVMEMEX-1AI TAB
			groupBox1AI.Controls.Find("MOD1AIcbI0", true)[0].Text = _("VOLTAGE_INPUT");
			groupBox1AI.Controls.Find("MOD1AIcbI1", true)[0].Text = _("CURRENT_INPUT");
			for (int i = 0; i < 2; i++) {
				// The selection is read before the branch, so each box restores its own previous
				// position into its own list.
				int indexcfg = (groupBox1AI.Controls.Find(String.Format("MOD1AIcfg{0}", i), true)[0] as ComboBox).SelectedIndex;
				// Box 0 gets OFF plus four ranges (five entries, restore index -1 to 4). Box 1
				// gets OFF plus three ranges (four entries, -1 to 3). Each box keeps its own list
				// length across calls, so the saved index fits the rebuilt list.
				if (i == 0) {
					(groupBox1AI.Controls.Find(String.Format("MOD1AIcfg{0}", i), true)[0] as ComboBox).Items.Clear();
					(groupBox1AI.Controls.Find(String.Format("MOD1AIcfg{0}", i), true)[0] as ComboBox).Items.Add(_("OFF"));
					(groupBox1AI.Controls.Find(String.Format("MOD1AIcfg{0}", i), true)[0] as ComboBox).Items.Add(_("AIN_0_10"));
					(groupBox1AI.Controls.Find(String.Format("MOD1AIcfg{0}", i), true)[0] as ComboBox).Items.Add(_("AIN_-10_10"));
					(groupBox1AI.Controls.Find(String.Format("MOD1AIcfg{0}", i), true)[0] as ComboBox).Items.Add(_("AIN_0_1"));
					(groupBox1AI.Controls.Find(String.Format("MOD1AIcfg{0}", i), true)[0] as ComboBox).Items.Add(_("AIN_-1_1"));
					(groupBox1AI.Controls.Find(String.Format("MOD1AIcfg{0}", i), true)[0] as ComboBox).SelectedIndex = indexcfg;
				}
				else {
					(groupBox1AI.Controls.Find(String.Format("MOD1AIcfg{0}", i), true)[0] as ComboBox).Items.Clear();
					(groupBox1AI.Controls.Find(String.Format("MOD1AIcfg{0}", i), true)[0] as ComboBox).Items.Add(_("OFF"));
					(groupBox1AI.Controls.Find(String.Format("MOD1AIcfg{0}", i), true)[0] as ComboBox).Items.Add(_("AIN_0_20"));
					(groupBox1AI.Controls.Find(String.Format("MOD1AIcfg{0}", i), true)[0] as ComboBox).Items.Add(_("AIN_4_20"));
					(groupBox1AI.Controls.Find(String.Format("MOD1AIcfg{0}", i), true)[0] as ComboBox).Items.Add(_("AIN_-20_20"));
					(groupBox1AI.Controls.Find(String.Format("MOD1AIcfg{0}", i), true)[0] as ComboBox).SelectedIndex = indexcfg;
				}
			}
			// Headings are found recursively; names that begin with a digit match as plain
			// strings.
			groupBox1AI.Controls.Find("1AIInputStatusLabel", true)[0].Text = _("INPUT_STATUS");
			groupBox1AI.Controls.Find("1AIInputModeLabel", true)[0].Text = _("INPUT_MODE");
			groupBox1AI.Controls.Find("1AIRegValueLabel", true)[0].Text = _("REGISTER_VALUE");
			groupBox1AI.Controls.Find("1AIValueLabel", true)[0].Text = _("VALUE");
			groupBox1AI.Controls.Find("1AIAlarmLevelLabel", true)[0].Text = _("ALARM_LEVEL");
			groupBox1AI.Controls.Find("1AIAlarmLevelMin", true)[0].Text = _("MIN");
			groupBox1AI.Controls.Find("1AIAlarmLevelMax", true)[0].Text = _("MAX");
			groupBox1AI.Controls.Find("1AIRememberAlarmLabel", true)[0].Text = _("REMEMBER_ALARM");
			groupBox1AI.Controls.Find("1AIAlarmStatusLabel", true)[0].Text = _("ALARM_STATUS");
			groupBox1AI.Controls.Find("MOD1AIFilteringLbl", true)[0].Text = _("FILTERING");
			groupBox1AI.Controls.Find("MOD1AIAlarmgb", true)[0].Text = _("ALARM_OUTPUT_SETTINGS");
			groupBox1AI.Controls.Find("MOD1AI_ALARMOUT_CFG0", true)[0].Text = _("CONFIGURE");
			groupBox1AI.Controls.Find("MOD1AIAlarmTempValueLbl", true)[0].Text = _("ALARM_LEVEL_VALUE");
			groupBox1AI.Controls.Find("MOD1AIAlarmHistereza", true)[0].Text = _("HYSTERESIS");
			groupBox1AI.Controls.Find("MOD1AIAlarmStatus", true)[0].Text = _("ALARM_STATUS");

			//EVMEMEX-1AO TAB
			groupBox1AOIn.Controls.Find("label20", true)[0].Text = _("INPUTS_STATUS");
			groupBox1AOIn.Controls.Find("label19", true)[0].Text = _("COUNTER_VALUE");
			groupBox1AOIn.Controls.Find("label18", true)[0].Text = _("CAPTURED_VALUE");
			groupBox1AOIn.Controls.Find("label15", true)[0].Text = _("CAPTURE");
			groupBox1AOIn.Controls.Find("label24", true)[0].Text = _("STATUS");
			groupBox1AOIn.Controls.Find("label17", true)[0].Text = _("COUNTER_CONF");
			groupBox1AOIn.Text = _("CONF_INPUTS_COUNTERS");
			for (int i = 0; i < 2; i++) {
				groupBox1AOIn.Controls.Find(String.Format("MOD1AOck{0:X}", i), true)[0].Text = _("CONFIGURE");
				groupBox1AOIn.Controls.Find(String.Format("MOD1AOcl{0:X}", i), true)[0].Text = String.Format(_("COUNTER"), i + 1);
			}
			// Output section: MOD1AODefReg and MOD1AODefVal both receive the DEF_VALUE text.
			groupBox1AOut.Controls.Find("MOD1AOReg", true)[0].Text = _("REGISTER_VALUE");
			groupBox1AOut.Controls.Find("MOD1AOVal", true)[0].Text = _("VALUE");
			groupBox1AOut.Controls.Find("MOD1AODefReg", true)[0].Text = _("DEF_VALUE");
			groupBox1AOut.Controls.Find("MOD1AODefVal", true)[0].Text = _("DEF_VALUE");
			groupBox1AOut.Controls.Find("WATCHDOG", true)[0].Text = _("WATCHDOG");
			groupBox1AOut.Text = _("CONF_OUTPUTS");
			// Two output channels. Each list is cleared once before the branch, so the branches
			// only add entries.
			for (int i = 0; i < 2; i++) {
				groupBox1AOut.Controls.Find(String.Format("MOD1AOName{0:X}", i), true)[0].Text = String.Format(_("CHANNEL"), i + 1);
				int indexcfg = (groupBox1AOut.Controls.Find(String.Format("MOD1AOcfg{0}", i), true)[0] as ComboBox).SelectedIndex;

				(groupBox1AOut.Controls.Find(String.Format("MOD1AOcfg{0}", i), true)[0] as ComboBox).Items.Clear();
				// Index 1 gets OFF and AO_0_10 (two entries, restore index -1 to 1); index 0 gets
				// OFF, AO_0_20 and AO_4_20 (three entries). For example, channel 0 showing AO_4_20
				// saves 2, and 2 is re-selected once the three entries are back.
				if (i == 1) {
					(groupBox1AOut.Controls.Find(String.Format("MOD1AOcfg{0}", i), true)[0] as ComboBox).Items.Add(_("OFF"));
					(groupBox1AOut.Controls.Find(String.Format("MOD1AOcfg{0}", i), true)[0] as ComboBox).Items.Add(_("AO_0_10"));
				}
				else {
					(groupBox1AOut.Controls.Find(String.Format("MOD1AOcfg{0}", i), true)[0] as ComboBox).Items.Add(_("OFF"));
					(groupBox1AOut.Controls.Find(String.Format("MOD1AOcfg{0}", i), true)[0] as ComboBox).Items.Add(_("AO_0_20"));
					(groupBox1AOut.Controls.Find(String.Format("MOD1AOcfg{0}", i), true)[0] as ComboBox).Items.Add(_("AO_4_20"));
				}
				(groupBox1AOut.Controls.Find(String.Format("MOD1AOcfg{0}", i), true)[0] as ComboBox).SelectedIndex = indexcfg;
			}

			//EVMEMEX-ETH-I TAB
			modEthInputGroup.Text = _("CONF_INPUTS_COUNTERS");
			modEthInputGroup.Controls["tlpi"].Controls["INPUTFILTER"].Text = _("FILTER");
			modEthInputGroup.Controls["tlpi"].Controls["label20"].Text = _("INPUTS_STATUS");
			modEthInputGroup.Controls["tlp"].Controls["label19"].Text = _("COUNTER_VALUE");
			modEthInputGroup.Controls["tlp"].Controls["label18"].Text = _("CAPTURED_VALUE");
			modEthInputGroup.Controls["tlp"].Controls["label15"].Text = _("CAPTURE");
			modEthInputGroup.Controls["tlp"].Controls["label24"].Text = _("STATUS");
			modEthInputGroup.Controls["tlp"].Controls["label17"].Text = _("COUNTER_CONF");
			for (int i = 0; i < 4; i++) {
				modEthInputGroup.Controls["tlp"].Controls[String.Format("MODETHck{0:X}", i)].Text = _("CONFIGURE");
				modEthInputGroup.Controls["tlp"].Controls[String.Format("MODETHcl{0:X}", i)].Text = String.Format(_("COUNTER"), (i + 1));
			}

			modEthOutputGroup.Text = _("CONF_OUTPUTS");
			modEthOutputGroup.Controls["tlpOutputs"].Controls["label22"].Text = _("DEF_OUTPUTS");
			modEthOutputGroup.Controls["tlpOutputs"].Controls["label21"].Text = _("OUTPUTS_STATUS");
			modEthOutputGroup.Controls["tlpOutputs"].Controls["label29"].Text = _("WATCHDOG");

			// Tooltips
			openToolTip.SetToolTip(openFileButton, _("TOOLTIP_OPEN_FILE"));
			saveToolTip.SetToolTip(saveButton, _("TOOLTIP_SAVE_FILE"));
			uploadToolTip.SetToolTip(sendToDevice, _("TOOLTIP_UPLOAD"));
			downloadToolTip.SetToolTip(connectButton, _("TOOLTIP_DOWNLOAD"));
			onlineTooltip.SetToolTip(connectionButton, _("TOOLTIP_ONLINE"));

			// currentModule and label1 are fields of the form set directly, outside the per-tab
			// blocks.
			currentModule.Text = _("DEV_TYPE");
			label1.Text = _("PROGRESS");

			// ShowUSBStatus runs last, after every caption above has its new text, so nothing it
			// writes to the controls is overwritten by this method.
			ShowUSBStatus();
		}
	}
}
