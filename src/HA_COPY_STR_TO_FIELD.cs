/*
 * Request 33 that sends text for a position, with Length set to the text's character count.
 */
namespace TerminalHelpers
{
    public class HA_COPY_STR_TO_FIELD : HA_BASE
    {
        public HA_COPY_STR_TO_FIELD(int position, string text)
        {
            FunctionNumber = 33;
            DataString = text;
            Length = (uint)text.Length;
            PSPosition = (uint)position;
        }
    }
}
