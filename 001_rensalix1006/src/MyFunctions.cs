namespace rensalix
{
    internal class MyFunctions
    {
        /// <summary>
        /// Build the SW module message bytes for the function and its load data (null for an unknown function)
        /// </summary>
        internal static byte[] GetSWmessageBytes(byte address, byte function, object loadData)
        {
            // Each case casts or unboxes loadData to the type it expects. A boxed int for a byte
            // case, or any other mismatched type, throws InvalidCastException, and null throws for
            // the byte cases.
            switch (function)
            {
                case (byte)Msg_Function.TEXT_PSU_MODULE_DATA:
                    return new RequestMsg_0(address, (byte)loadData).GetBytes();
                case (byte)Msg_Function.RELOAD_PSU_PARAMS:
                    return new RequestMsg_9(address, (string)loadData).GetBytes();
                case (byte)Msg_Function.PSS_SYSTEM_INFORMATION:
                    return new RequestMsg_11(address).GetBytes();
                case (byte)Msg_Function.PSS_SYSTEM_DATA:
                    return new RequestMsg_18(address, (byte)loadData).GetBytes();
                case (byte)Msg_Function.WRITE_DATA_ARRAY:
                    return new RequestMsg_19(address, (DataArray_Request)loadData).GetBytes();
                case (byte)Msg_Function.READ_FILE_FROM_SD:
                    return new RequestMsg_60(address, (FileBlockFromSDcard_Request)loadData).GetBytes();
                // Unknown function codes yield null, so callers must check before sending.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Build the SW module message bytes in the old layout (only the SD-card file block)
        /// </summary>
        internal static byte[] GetSWmessageBytes_Old(byte address, byte function, object loadData)
        {
            // Every other function code yields null in the old layout.
            if (function == (byte)Msg_Function.READ_FILE_FROM_SD)
                return new RequestMsg_60_Old(address, (FileBlockFromSDcard_Old_Request)loadData).GetBytes();
            return null;
        }
    }
}
