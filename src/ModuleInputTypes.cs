namespace EVMEMEX.ModulyModbus.Konfigurator
{
    /// <summary>
    /// Input type codes of a 1AI channel (low 4 bits of INPUT_CFG), in the order of the UI0
    /// channel's combo list in MOD1AI.cs: off, the voltage ranges, then the current ranges.
    /// </summary>
    public enum MOD1AIInputType
    {
        Off = 0,
        NAPIECIE_0_10V = 1,
        NAPIECIE_0_2_10V = 2,
        NAPIECIE_0_32mV = 3,
        NAPIECIE_0_64mV = 4,
        PRAD_4_20mA = 5,
        PRAD_0_20mA = 6,
        PRAD_0_20mA_ZAS0_5V = 7
    }

    /// <summary>
    /// UI0 is the voltage and current channel; Channel is the number of channels of MOD1AIData.
    /// </summary>
    public enum MOD1AIChannelNumber
    {
        UI0 = 0,
        Channel = 2
    }

    /// <summary>
    /// Input type codes of the 1TI1DO channel (low 5 bits of INPUT_CFG), the positions of the
    /// input-mode list of TEConfiguration. The page scales them as the 6TI page scales the same
    /// codes: 1 in tenths of a mV, 2 in hundredths of a mV, 12 (RES_0_8k) in ohms, and every
    /// other code, the thermocouples and resistance thermometers among them, in tenths of a °C.
    /// </summary>
    public enum MOD1TI1DOInputType
    {
        Off = 0,
        TC_J = 1,
        TC_K = 2,
        TERM_OHM = 12
    }

    /// <summary>
    /// Channel is the number of channels of MOD1TI1DOData.
    /// </summary>
    public enum MOD1TI1DOChannelNumber
    {
        Channel = 1
    }
}
