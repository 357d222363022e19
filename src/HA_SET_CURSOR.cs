/*
 * Request 40 that sends only a position and leaves the text empty.
 */
namespace TerminalHelpers
{
    public class HA_SET_CURSOR : HA_BASE
    {
        public HA_SET_CURSOR(int position)
        {
            FunctionNumber = 40;
            DataString = "";
            Length = 0;
            PSPosition = (uint)position;
        }
    }
}
