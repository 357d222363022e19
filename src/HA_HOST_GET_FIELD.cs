/*
 * Host-level request 1002 with no payload, so the reply's DataString carries the result.
 */
namespace TerminalHelpers
{
    public class HA_HOST_GET_FIELD : HA_BASE
    {
        public HA_HOST_GET_FIELD()
        {
            FunctionNumber = 1002;
            DataString = "";
            Length = 0;
            PSPosition = 0;
        }
    }
}
