/*
 * Holds what is known of one controller: the address and password used to reach it, its system
 * information, and a current and a new config data set, which each constructor creates afresh. The
 * constructors differ in where the address and system information come from: the default address
 * with empty info, a TCP connect reply, or a PSS system information reply with the default
 * address. The connectInfo and systemInfo properties return the held objects, so changes made
 * through them reach this site.
 */
namespace rensalix
{
    /// <summary>
    /// Data kept for one connected controller: connect info, system information and config data
    /// </summary>
    public class SiteData
    {
        ConnectInfo _connectInfo;
        SystemInfo _systemInfo;
        ConfigData _configData;
        /// <summary>
        /// This set is kept apart from _configData, and no code here copies one into the other.
        /// </summary>
        ConfigData _newConfigData;

        public SiteData()
        {
            _connectInfo = new ConnectInfo(Msg_Head.DEFAULT_ADDRESS, null);
            _systemInfo = new SystemInfo(string.Empty, 0);
            _configData = new ConfigData();
            _newConfigData = new ConfigData();
        }
        public SiteData(string password,
                        enConnectStatus connectStatus,
                        TCP_Response_CL.s_TCP_ConnectInfo connectingInfo)
        {
            _connectInfo = new ConnectInfo(connectingInfo.address, password);
            _systemInfo = new SystemInfo(connectingInfo.systemName, connectingInfo.systemType);
            _configData = new ConfigData();
            _newConfigData = new ConfigData();
        }
        public SiteData(string password,
                        enConnectStatus connectStatus,
                        PSS_SystemInformation systemInformation)
            : this()
        {
            _connectInfo = new ConnectInfo(Msg_Head.DEFAULT_ADDRESS, password);
            _systemInfo.RefreshSystemInfo(systemInformation);
        }

        public ConnectInfo connectInfo
        {
            get { return _connectInfo; }
        }
        public SystemInfo systemInfo
        {
            get { return _systemInfo; }
        }
        public ConfigData configData
        {
            get { return _configData; }
        }
        public ConfigData newConfigData
        {
            get { return _newConfigData; }
        }

        public class ConnectInfo
        {
            public byte address;
            public string password;

            public ConnectInfo(byte address, string password)
            {
                this.address = address;
                this.password = password;
            }
        }

        public class SystemInfo
        {
            public string systemName;
            public string PCSname;
            public byte systemType;

            public SystemInfo(string systemName, byte systemType)
            {
                this.systemName = systemName;
                // No constructor sets the PCS name, so it stays empty until RefreshSystemInfo
                // copies it from a reply.
                this.PCSname = string.Empty;
                this.systemType = systemType;
            }

            public void RefreshSystemInfo(PSS_SystemInformation systemInformation)
            {
                systemName = systemInformation.systemName;
                PCSname = systemInformation.PCSName;
                systemType = systemInformation.systemType;
            }
        }
    }
}
