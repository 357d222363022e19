/*
 * Request 2 with every payload property left empty or zero.
 */
namespace TerminalHelpers
{
    public class HA_DISCONNECT_PS : HA_BASE
    {
        public HA_DISCONNECT_PS()
        {
            FunctionNumber = 2;
            DataString = "";
            Length = 0;
            PSPosition = 0;
        }
    }
}
