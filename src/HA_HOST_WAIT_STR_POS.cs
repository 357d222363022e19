/*
 * Request 1003 that carries the same fields as HA_HOST_WAIT_FIELD_POS, including MatchCase and
 * TimeoutSec, and differs only in its function number.
 */
namespace TerminalHelpers
{
    public class HA_HOST_WAIT_STR_POS : HA_BASE
    {
        public HA_HOST_WAIT_STR_POS(int position, string text, bool matchCase, int timeoutSec)
        {
            FunctionNumber = 1003;
            DataString = text;
            Length = (uint)text.Length;
            PSPosition = (uint)position;
            MatchCase = matchCase;
            TimeoutSec = timeoutSec;
        }
    }
}
