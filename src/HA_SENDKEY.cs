/*
 * Request 3 that sends the key text as DataString, with Length set to its character count.
 */
namespace TerminalHelpers
{
    public class HA_SENDKEY : HA_BASE
    {
        public HA_SENDKEY(string text)
        {
            FunctionNumber = 3;
            DataString = text;
            Length = (uint) text.Length;
            PSPosition = 0;
        }
    }
}
