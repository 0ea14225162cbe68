/*
 * Extends a site with how it is reached and where it sits in a node tree, plus state for alarm
 * acknowledgement and automatic reconnection. Every field is plain storage behind a read-write
 * property, with no validation and no events.
 */
namespace rensalix
{
    public class TCPsite : Site
    {
        string _remoteEP;
        enRemoteTypes _siteType;
        string _siteNodeName;
        string _siteParentNodeName;
        bool _alarmsAcknowledged;
        int _autoReconnectTmr;
        bool _autoReconnectFailed;

        /// <summary>
        /// Leaves the last three fields at their defaults (false, 0, false), the same values the
        /// full constructor sets explicitly; the general system type and alarm in Site are not set
        /// on this path.
        /// </summary>
        public TCPsite() : base()
        {
            _remoteEP = null;
            _siteType = enRemoteTypes.UNDEFINED;
            _siteNodeName = null;
            _siteParentNodeName = null;
        }
        /// <summary>
        /// Connection details go to the Site constructor, which also derives the general system
        /// type; the TCP-specific values are stored as given, with no null checks.
        /// </summary>
        public TCPsite(string remoteEP,
                       enRemoteTypes siteType,
                       string siteNodeName,
                       string siteParentNodeName,
                       string password,
                       enConnectStatus connectStatus,
                       TCP_Response_CL.s_TCP_ConnectInfo connectingInfo)
            : base(password, connectStatus, connectingInfo)
        {
            _remoteEP = remoteEP;
            _siteType = siteType;
            _siteNodeName = siteNodeName;
            _siteParentNodeName = siteParentNodeName;
            _alarmsAcknowledged = false;
            _autoReconnectTmr = 0;
            _autoReconnectFailed = false;
        }

        public string remoteEP
        {
            get { return _remoteEP; }
            set { _remoteEP = value; }
        }
        public enRemoteTypes siteType
        {
            get { return _siteType; }
            set { _siteType = value; }
        }
        public string siteNodeName
        {
            get { return _siteNodeName; }
            set { _siteNodeName = value; }
        }
        public string siteParentNodeName
        {
            get { return _siteParentNodeName; }
            set { _siteParentNodeName = value; }
        }
        public bool alarmsAcknowledged
        {
            get { return _alarmsAcknowledged; }
            set { _alarmsAcknowledged = value; }
        }
        /// <summary>
        /// A plain int with no range checks; nothing in this class counts it up or down or ties it
        /// to autoReconnectFailed.
        /// </summary>
        public int autoReconnectTmr
        {
            get { return _autoReconnectTmr; }
            set { _autoReconnectTmr = value; }
        }
        public bool autoReconnectFailed
        {
            get { return _autoReconnectFailed; }
            set { _autoReconnectFailed = value; }
        }
    }
}
