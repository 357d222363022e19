/*
 * Initialize request 1000 sent by Connect; a null path becomes an empty string, which makes Length
 * 0.
 */
namespace TerminalHelpers
{
    public class HA_HOST_INITIALIZE : HA_BASE
    {
        public HA_HOST_INITIALIZE(string pathDll)
        {
            FunctionNumber = 1000;
            DataString = pathDll ?? "";
            Length = (uint)DataString.Length;
            PSPosition = 0;
        }
    }

}
