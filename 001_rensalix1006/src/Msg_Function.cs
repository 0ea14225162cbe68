namespace rensalix
{
    /// <summary>
    /// Function numbers of the SW module messages sent to the controller
    /// </summary>
    public enum Msg_Function : byte
    {
        /// <summary>
        /// Values are the function codes sent on the wire, not ordinals, so renumbering any member
        /// changes the protocol.
        /// </summary>
        TEXT_PSU_MODULE_DATA = 0,
        RELOAD_PSU_PARAMS = 9,
        PSS_SYSTEM_INFORMATION = 11,
        PSS_SYSTEM_DATA = 18,
        WRITE_DATA_ARRAY = 19,
        READ_FILE_FROM_SD = 60
    }
}
