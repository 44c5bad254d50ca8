using System.Configuration;

namespace EVMEMEX.ModulyModbus.Konfigurator
{
    /// <summary>
    /// Where the program finds the vendor's files and links, read from the appSettings of
    /// Konfigurator.exe.config, one key per member.
    /// </summary>
    public static class Branding
    {
        public static string SoftwareXMLLocation => ConfigurationManager.AppSettings["SoftwareXMLLocation"];
        public static string FirmwareXMLLocation => ConfigurationManager.AppSettings["FirmwareXMLLocation"];
        public static string LocalFirmwareLocation => ConfigurationManager.AppSettings["LocalFirmwareLocation"];
        public static string Link1Label => ConfigurationManager.AppSettings["Link1Label"];
        public static string Link1Destination => ConfigurationManager.AppSettings["Link1Destination"];
        public static string Link2Label => ConfigurationManager.AppSettings["Link2Label"];
        public static string Link2Destination => ConfigurationManager.AppSettings["Link2Destination"];
    }
}
