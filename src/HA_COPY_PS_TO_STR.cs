/*
 * Request 8 that sends a position and length with an empty DataString, so the host has a span to
 * fill.
 */
namespace TerminalHelpers
{
    public class HA_COPY_PS_TO_STR : HA_BASE
    {
        public HA_COPY_PS_TO_STR(int position, int length)
        {
            FunctionNumber = 8;
            DataString = "";
            Length = (uint)length;
            PSPosition = (uint)position;
        }
    }
}
