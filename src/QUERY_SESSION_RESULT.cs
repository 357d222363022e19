/*
 * Reads rows as a 16-bit integer at byte offset 14 of the buffer and cols at offset 16.
 */
using System;

namespace TerminalHelpers
{
    public class QUERY_SESSION_RESULT
    {
        public int cols { get; set; } = 0;
        public int rows { get; set; } = 0;
        public QUERY_SESSION_RESULT(byte[] data)
        {
            // Errors are swallowed, so a buffer too short for a read leaves that value at 0.
            try
            {
                rows = BitConverter.ToInt16(data, 14);
                cols = BitConverter.ToInt16(data, 16);
            }
            catch
            {
            }
        }
    }
}
