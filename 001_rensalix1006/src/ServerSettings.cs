using System;
using System.Collections.Generic;
using System.Collections;


using System.Net.Sockets;





namespace rensalix
{
	// Status of the PCUs on a server.
	public enum enPCUsOfServerStatus : int
	{
		/// <summary>
		/// UNKNOWN is 0, the value a field of this type holds before it is assigned.
		/// </summary>
		UNKNOWN = 0,
		ALL_PCUS_OK,
		SOME_PCUS_NOT_OK,
		SOME_PCUS_ACKNOWLEDGED
	}
	
	// Type of remote connection.
	public enum enRemoteTypes : int
    {
		UNDEFINED = 0,		// Site is not defined.
		SINGLE_SITE,		// Site includes only one PCU.
		GROUPED_SITE,		// Site includes more than one PCU.
		SINGLE_SERVER,		// Server has only one connection to this client.
		GROUPED_SERVER		// Server has several connections to this client.	
	}

	/// <summary>
	/// Values are implicit and sequential, and the trailing numbers record them, so inserting a
	/// member renumbers every later one.
	/// </summary>
	public enum enResponseTypes: int
    {
        UNKNOWN = 0,
		SYSTEM_DATA,					// 1
		PASSWORD_CONFIRMATION,          // 2
		SYSTEM_INFORMATION,				// 3
		DATA_ARRAY_RESPONSE,			// 4
		DATA_ARRAY_UPDATED,				// 5
        FILE_BLOCK_FROM_SD_CARD_OLD,    // 6
        FILE_BLOCK_FROM_SD_CARD         // 7
	}

	// ===================================================================================================
	#region class TCPserver
	/// <summary>
	/// Class of TCP server. 
	/// </summary>
	public class TCPserver
	{
		private	string					_remoteEP;				// Remote ip:port.
		private byte					_address;
		private enConnectStatus			_connectStatus;			// Status of TCP connection.
		private Alarms.enGeneralAlarms	_serverGeneralAlarm;		// Most critical alarm on this site.
		private bool					_alarmsAcknowledged;	// All alarms acknowledged.

		private enPCUsOfServerStatus		_pcusOfServerStatus;	// Status of remote PCUs.

		private string					_password;				// Last pass word.


		private	enRemoteTypes			_serverType;			// Type of this server.
		private string					_serverNodeName;			// Node name of server (in TreeView). Equals servers name.
		private string					_serverParentNodeName;	// The name of the parent Node (in TreeView).
		private string					_tollTipText;			// Last mouse-over text.
		private int						_autoReconnectTmr;
		private bool					_autoReconnectFailed;

		private SortedList<string, byte> _PCUsList;		// All the PCUs on this server.

		/// <summary>
		/// Leaves the connection status at 0 (UNDEFINED), the timer at 0, both flags false and the
		/// PCU list null.
		/// </summary>
		public TCPserver()
		{
			// Not "_address", this value is mandatory. The '_address' initial value is 0.
			
			this._remoteEP				= null;
			this._password				= null;

			this._serverType			= enRemoteTypes.UNDEFINED;
			this._serverNodeName			= null;
			this._serverParentNodeName	= null;
			this._tollTipText			= null;

			// Readers of PCUsList must handle null when this constructor was used.
			this._PCUsList				= null;
		}
		
		public TCPserver( string remoteEP, byte address, string password, enRemoteTypes serverType, string serverNodeName, string serverParentNodeName, 
							enConnectStatus connectStatus, SortedList<string, byte> PCUsList )
		{
			this._remoteEP					= remoteEP;
			this._address					= address;
			this._connectStatus				= connectStatus;
			// Alarm and PCU status get explicit starting values here, while the parameterless
			// constructor leaves them at their type defaults.
			this._serverGeneralAlarm			= Alarms.enGeneralAlarms.NOT_ACTIVATED;
			this._alarmsAcknowledged		= false;
			this._pcusOfServerStatus		= enPCUsOfServerStatus.UNKNOWN;
			 
			this._password					= password;

			this._serverType					= serverType;
			this._serverNodeName				= serverNodeName;
			this._serverParentNodeName		= serverParentNodeName;
			// Empty here but null from the parameterless constructor, so readers must allow both.
			this._tollTipText				= "";
			this._autoReconnectTmr			= 0;
			this._autoReconnectFailed		= false;

			// The caller's list itself is stored, not a copy, so later changes to that list show
			// up here.
			this._PCUsList					= PCUsList;
		}
		
		public string remoteEP
        {
			get { return this._remoteEP; }
			set { this._remoteEP = value; }
		}

		public byte address
		{
			get { return this._address; }
			set { this._address = value; }
		}

		public enConnectStatus connectStatus
        {
			get { return this._connectStatus; }
			set { this._connectStatus = value; }
		}

		public Alarms.enGeneralAlarms serverGeneralAlarm
        {
			get { return this._serverGeneralAlarm; }
			set { this._serverGeneralAlarm = value; }
		}

		public bool alarmsAcknowledged
        {
			get { return this._alarmsAcknowledged; }
			set { this._alarmsAcknowledged = value; }
		}

		public enPCUsOfServerStatus pcusOfServerStatus
		{
			get { return this._pcusOfServerStatus; }
			set { this._pcusOfServerStatus = value; }
		}

		/// <summary>
		/// There is no setter, so the password can be given only through the constructor.
		/// </summary>
		public string password
        {
			get { return this._password; }
		}

		public enRemoteTypes serverType
        {
			get { return this._serverType; }
			set { this._serverType = value; }
		}

		public string serverNodeName
        {
			get { return this._serverNodeName; }
			set { this._serverNodeName = value; }
		}

		public string serverParentNodeName
        {
			get { return this._serverParentNodeName; }
			set { this._serverParentNodeName = value; }
		}

		public string tollTipText
        {
			get { return this._tollTipText; }
			set { this._tollTipText = value; }
		}

		public int autoReconnectTmr
        {
			get { return this._autoReconnectTmr; }
			set { this._autoReconnectTmr = value; }
		}

		public bool autoReconnectFailed
        {
			get { return this._autoReconnectFailed; }
			set { this._autoReconnectFailed = value; }
		}

		/// <summary>
		/// Keys are unique and kept in sorted order, and adding an existing key throws.
		/// </summary>
		public SortedList<string, byte> PCUsList
        {
			get { return this._PCUsList; }
			set { this._PCUsList = value; }
		}
	}
	#endregion


}
