/*
 * Stored hardware identity of a terminal: serial number, motherboard type, maker and serial,
 * network card MAC and CPU id.
 */
using ViewModels.BaseModel;

namespace ViewModels.StorageModel
{
    public class TerminalInfo: BaseStorModel
    {
        public string TerminalSN { get; set; }

        public string MotherboardType { get; set; }
        public string MotherboardManufacturer { get; set; }

        public string MotherboardSN { get; set; }
      
        public string NetworkCardMac { get; set; }

        public string CPUID { get; set; }
    }
}
