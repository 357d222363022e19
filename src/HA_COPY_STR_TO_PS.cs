/*
 * Request 15 that sends text and a position; for example, "AB" at 10 sends Length 2 and PSPosition
 * 10.
 */
namespace TerminalHelpers
{
    public class HA_COPY_STR_TO_PS : HA_BASE
    {
        public HA_COPY_STR_TO_PS(int position, string text)
        {
            FunctionNumber = 15;
            DataString = text;
            Length = (uint)text.Length;
            PSPosition = (uint)position;
        }
    }
}
