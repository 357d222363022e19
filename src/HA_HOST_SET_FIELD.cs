/*
 * Host-level request 1001 that carries the text and its length and leaves PSPosition at 0.
 */
namespace TerminalHelpers
{
    public class HA_HOST_SET_FIELD : HA_BASE
    {
        public HA_HOST_SET_FIELD(string text)
        {
            FunctionNumber = 1001;
            DataString = text;
            Length = (uint)text.Length;
            PSPosition = 0;
        }
    }
}
