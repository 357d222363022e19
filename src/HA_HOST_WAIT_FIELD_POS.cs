/*
 * Request 1004 that carries text, a position, a case flag and a timeout in seconds; unlike most
 * requests here, it also fills MatchCase and TimeoutSec.
 */
namespace TerminalHelpers
{
    public class HA_HOST_WAIT_FIELD_POS : HA_BASE
    {
        public HA_HOST_WAIT_FIELD_POS(int position, string text, bool matchCase, int timeoutSec)
        {
            FunctionNumber = 1004;
            DataString = text;
            Length = (uint)text.Length;
            PSPosition = (uint)position;
            MatchCase = matchCase;
            TimeoutSec = timeoutSec;
        }
    }
}
