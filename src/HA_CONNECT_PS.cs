/*
 * Request with function number 1 that carries the session ID in DataString and its length in
 * Length.
 */
namespace TerminalHelpers
{
    public class HA_CONNECT_PS : HA_BASE
    {
        public HA_CONNECT_PS(string sessionID)
        {
            FunctionNumber = 1;
            DataString = sessionID;
            Length = (uint)sessionID.Length;
            PSPosition = 0;
        }
    }
}
