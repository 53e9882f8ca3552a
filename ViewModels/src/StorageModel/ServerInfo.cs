using ViewModels.BaseModel;

namespace ViewModels.StorageModel
{
    public enum ServerType
    {
        ST_TCP = 0,
        ST_UDP = 1
    }

    public class ServerInfo : BaseStorModel
    {
        /// <summary>
        /// The defaults point at a local TCP server on port 18020 until the user changes them.
        /// </summary>
        public ServerInfo()
        {
            SrvType = ServerType.ST_TCP;
            IpAddress = "127.0.0.1";
            Port = 18020;
        }
        public string IpAddress { set; get; }
        public int Port { set; get; }
        public ServerType SrvType { set; get; }
    }
}
