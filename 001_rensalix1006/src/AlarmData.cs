/*
 * Declares an empty alarm data class with no members or behaviour.
 */
namespace rensalix
{
    public class AlarmData
    {
    }
}
