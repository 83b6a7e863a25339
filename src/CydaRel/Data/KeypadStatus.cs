/*
 * Reports the trigger state: pressed is START, released is STOP.
 */
namespace CydaRel.Data
{
    /**扳机状态*/
    public enum KeypadStatus
    {
        START, STOP
    }
}
