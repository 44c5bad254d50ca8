/*
 * Language choices numbered 0 to 4 in declared order, since only Polski is set explicitly.
 */
namespace EVMEMEX.ModulyModbus.Konfigurator
{
    public enum LanguageType
    {
        Polski=0,
        English,
        Русский,
        Český,
        Deutsch,
    }
}
