namespace rensalix
{
    public class SystemTypes
    {
        /// <summary>
        /// Controller types 17..22 (AD-1/10/50, AC-1/10/50) are normal systems, the rest are undefined
        /// </summary>
        public static enGeneralSystemTypes GetGeneralSystemType(byte systemType)
        {
            // Both bounds are inclusive: 17 and 22 give NORMAL, while 16 and 23 give UNDEFINED.
            if ((systemType >= 17) && (systemType <= 22))
                return enGeneralSystemTypes.NORMAL;
            return enGeneralSystemTypes.UNDEFINED;
        }
    }
}
