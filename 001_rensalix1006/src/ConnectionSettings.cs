namespace rensalix
{
	/// <summary>
	/// UNDEFINED is 0, so an enum field that is never assigned reads as UNDEFINED rather than as a
	/// real state.
	/// </summary>
	public enum enConnectStatus : int
    {
		UNDEFINED = 0,		// Not in use.
		DISCONNECTED,		// Closed.
		CONNECTED,
		CONNECTING,
		DISCONNECTING
	}

	public enum enConnectType : int
    {
		UNDEFINED = 0,
		NETWORK_TCP,		// PCUs Central TCP Client or server.
		COM_PORT,			// Normal one way COM_port.
		USB_HID		        // PCUs door.
	}

    public enum enGeneralConnectStatus: int
    {
		UNDEFINED = 0,
		DISCONNECTED,
		CONNECTED_VIA_TCP_TO_REMOTE_SITE,
		CONNECTED_VIA_TCP_TO_REMOTE_PCU,
		CONNECTED_VIA_COMPORT,
		CONNECTED_VIA_USB_HID
	}

	public enum enGeneralSystemTypes : int
	{
		UNDEFINED = 0,
		NORMAL,
		HYBRID
	}
}
