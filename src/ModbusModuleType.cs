/*
 * Gives each module variant a fixed byte code, so a code read as a number maps straight to a named
 * variant. The codes are grouped in ranges of ten with gaps, such as no 9 or 17 to 19, so casting
 * any other number yields an unnamed value rather than Unknown. Each BOOT member equals its base
 * member plus 128, meaning the same low seven bits with the top bit set. Testing that bit
 * separates the two halves, and subtracting 128 recovers the base type.
 */
namespace EVMEMEX.ModulyModbus.Konfigurator
{
    public enum ModbusModuleType
    {
        MMT_8I8O = 0,
        MMT_16I = 1,
        MMT_16O = 2,
        MMT_6RO = 3,
        MMT_8TR = 4,
        MMT_8I8TR = 5,
        MMT_16IM = 6,
        MMT_16RO = 7,
        MMT_8I8RO = 8,
        MMT_6TE = 10,

        SDM_8I8O = 11,
        SDM_16I = 12,
        SDM_16IM = 13,
        SDM_16O = 14,
        SDM_6RO = 15,
        SDM_16RO = 16,

        MMT_8AI = 20,
        MMT_8AIL = 21,
        SDM_8AI = 22,
        SDM_6TE = 26,

        MMT_8AO = 30,
        SDM_8AO = 31,

        MMT_1AI = 40,
        MMT_1TE = 41,
        MMT_4DI = 42,
        MMT_2I2O = 43,
        MMT_4DO = 44,
        MMT_4DIM = 45,
        MMT_1AO = 46,

        /// <summary>
        /// MMT_ETH is declared out of numeric order, but its code of 39 still fits between the 30s
        /// and 40s groups.
        /// </summary>
        MMT_ETH = 39,

        STC9401_M = 60,
        SPI9401_M = 61,
        MMT_FBD_8I8O = 62,
        
        /// <summary>
        /// Base plus 128, for example MMT_8I8O at 0 becomes 128 and MMT_6TE at 10 becomes 138.
        /// </summary>
        MMT_8I8O_BOOT = 128,
        MMT_16I_BOOT = 129,
        MMT_16O_BOOT = 130,
        MMT_6RO_BOOT = 131,
        MMT_8TR_BOOT = 132,
        MMT_8I8TR_BOOT = 133,
        MMT_16IM_BOOT = 134,
        MMT_16RO_BOOT = 135,
        MMT_8I8RO_BOOT = 136,
        MMT_6TE_BOOT = 138,

        SDM_8I8O_BOOT = 139,
        SDM_16I_BOOT = 140,
        SDM_16IM_BOOT = 141,
        SDM_16O_BOOT = 142,
        SDM_6RO_BOOT = 143,
        SDM_16RO_BOOT = 144,

        MMT_8AI_BOOT = 148,
        MMT_8AIL_BOOT = 149,
        SDM_8AI_BOOT = 150,
        SDM_6TE_BOOT = 154,

        MMT_8AO_BOOT = 158,
        SDM_8AO_BOOT = 159,

        MMT_1AI_BOOT = 168,
        MMT_1TE_BOOT = 169,
        MMT_4DI_BOOT = 170,
        MMT_2I2O_BOOT = 171,
        MMT_4DO_BOOT = 172,
        MMT_4DIM_BOOT = 173,
        MMT_1AO_BOOT = 174,

        /// <summary>
        /// 39 plus 128 gives 167, matching the base code despite the out-of-order placement.
        /// </summary>
        MMT_ETH_BOOT = 167,

        STC9401_M_BOOT = 188,
        SPI9401_M_BOOT = 189,
        MMT_FBD_8I8O_BOOT = 190,

        /// <summary>
        /// 255 is the largest byte value and clashes with no base or BOOT code.
        /// </summary>
        Unknown = 255
    }
}
