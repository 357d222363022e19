using System.Text;

namespace TerminalHelpers
{
    public class HA_HOST_INITIALIZE : HA_BASE
    {
        /// <summary>
        /// Carries pathDll. Length is its character count, e.g. 12 for a 12-character path.
        /// </summary>
        public HA_HOST_INITIALIZE(string pathDll)
        {
            StringBuilder text = new StringBuilder();
            text.Append(pathDll);
            FunctionNumber = 1000;
            DataString = text.ToString();
            Length = (uint)text.Length;
            PSPosition = 0;
        }
    }

}
