/*
 * Request 7 with no payload, so the reply's fields carry the answer.
 */
namespace TerminalHelpers
{
    public class HA_QUERY_CURSOR_LOC : HA_BASE
    {
        public HA_QUERY_CURSOR_LOC()
        {
            FunctionNumber = 7;
            DataString = "";
            Length = 0;
            PSPosition = 0;
        }
    }
}
