/*
 * Request 34 that sends only a position; a negative int wraps to a large uint.
 */
namespace TerminalHelpers
{
    public class HA_COPY_FIELD_TO_STR : HA_BASE
    {
        public HA_COPY_FIELD_TO_STR(int position)
        {
            FunctionNumber = 34;
            DataString = "";
            Length = 0;
            PSPosition = (uint)position;
        }
    }
}
