/*
 * Drives one session through ClassMain: it connects, prints the whole screen, fills and reads back
 * the field between the Name and Phone: labels, sends Tab, prints the cursor, then waits for the
 * exit text.
 */
using System;
using TerminalHelpers;

namespace TerminalHelpers.Example
{
    /// <summary>
    /// Example: args are the EHLLAPI library's path, then the session id ("A" when left out).
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            using (ClassMain terminal = new ClassMain(args[0]))
            {
                Console.WriteLine("Connect: " + terminal.Connect(args.Length > 1 ? args[1] : "A"));
                Console.WriteLine(terminal.GetFullScreenArea());
                Console.WriteLine("SetFieldBetween: " + terminal.SetFieldBetween("Name", "Phone:", 0, "JOHN SMITH"));
                Console.WriteLine("GetFieldBetween: " + terminal.GetFieldBetween("Name", "Phone:", 0));
                Console.WriteLine("SendControlKey TAB: " + terminal.SendControlKey("TAB"));
                Console.WriteLine("GetCursor: " + terminal.GetCursor());
                // This checks column 3 of row 24 with a case-sensitive match and waits up to 5
                // seconds.
                Console.WriteLine("WaitTextPosition: " + terminal.WaitTextPosition(3, 24, "PF3=Exit", true, 5));
            }
        }
    }
}
