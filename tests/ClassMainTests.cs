/*
 * Runs each ClassMain operation end to end against the libhllapi.so found under stubs/, whose 80
 * by 24 screen matches stubs/screen.txt. FindStubs walks up from the test output directory to that
 * folder and sets HLLAPI_SCREEN during static initialization, before any test starts a helper.
 * Connected returns a terminal already connected to session A, and the caller disposes it. Several
 * tests call SetTimeout first so that an expected failure comes back at once or after a known time
 * instead of after the usual retries.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace TerminalHelpers.Tests
{
    /// <summary>
    /// One test for each ClassMain operation, through the helper program and the stand-in of stubs/.
    /// </summary>
    public class ClassMainTests
    {
        /// <summary>
        /// Stubs is declared before Library, so it is set first and Library can use it.
        /// </summary>
        private static readonly string Stubs = FindStubs();
        private static readonly string Library = Path.Combine(Stubs, "libhllapi.so");

        static string FindStubs()
        {
            string dir = AppContext.BaseDirectory;
            // If no folder up to the root holds stubs/screen.txt, GetDirectoryName returns null
            // and Path.Combine throws, failing the type's initialization.
            while (!File.Exists(Path.Combine(dir, "stubs", "screen.txt")))
                dir = Path.GetDirectoryName(dir);
            string stubs = Path.Combine(dir, "stubs");
            // Processes started later inherit this variable from the test process.
            Environment.SetEnvironmentVariable("HLLAPI_SCREEN", Path.Combine(stubs, "screen.txt"));
            return stubs;
        }

        static ClassMain Connected()
        {
            ClassMain terminal = new ClassMain(Library);
            Assert.True(terminal.Connect("A").IsSuccess);
            return terminal;
        }

        [Fact]
        public void InitializeStartsHelperAndLoadsLibrary()
        {
            using (ClassMain terminal = new ClassMain(Library))
            {
                Assert.True(terminal.Initialize().IsSuccess);
                Assert.True(terminal.IsInitialized);
            }
        }

        [Fact]
        public void PathThatDoesNotLoadGivesError()
        {
            using (ClassMain terminal = new ClassMain("/nonexistent/libhllapi.so"))
            {
                TerminalResult res = terminal.Initialize();
                Assert.True(res.IsError);
                // Initialize reports the load failure with the path in its message.
                Assert.Contains("/nonexistent/libhllapi.so", res.ErrorMessage);
                // The helper stays and refuses requests before a library is loaded.
                terminal.SetTimeout(0);
                // SetTimeout(0) stops retries, so the helper's refusal comes back at once.
                Assert.Equal("ERROR: (100000) The EHLLAPI library is not loaded", terminal.Connect("A").ToString());
            }
        }

        [Fact]
        public void HelperAnswersUnknownFunctionAndGoesOn()
        {
            using (ClassHostManager host = new ClassHostManager())
            {
                Assert.True(host.Connect(Library).IsSuccess);
                // 999 has no case in the helper, so the answer is an error with the message in
                // DataString.
                HA_BASE answer = host.SendMessageAndWait(new HA_BASE { FunctionNumber = 999 });
                Assert.Equal("Unknown function number 999", answer.DataString);
                Assert.True(answer.IsError);
                // The next request is still answered; 80,24 is the cols,rows text of ConnectPS.
                Assert.Equal("80,24", host.SendMessageAndWait(new HA_CONNECT_PS("A")).DataString);
            }
        }

        [Fact]
        public void ConnectGivesSizeAndDisconnects()
        {
            using (ClassMain terminal = new ClassMain(Library))
            {
                TerminalResult res = terminal.Connect("A");
                // ParamX holds the columns and ParamY the rows from that cols,rows answer.
                Assert.Equal(80, res.ParamX);
                Assert.Equal(24, res.ParamY);
                Assert.True(terminal.Disconnect().IsSuccess);
                terminal.SetTimeout(0);
                // After the disconnect, Query Cursor Location returns 1.
                Assert.Equal("ERROR: (100000) EHLLAPI function 7 returned 1", terminal.GetCursor().ToString());
            }
        }

        [Fact]
        public void UnknownSessionGivesError()
        {
            using (ClassMain terminal = new ClassMain(Library))
            {
                terminal.SetTimeout(0);
                // Only session A is known to the library, so Connect PS returns 1 for B.
                Assert.Equal("ERROR: (100000) EHLLAPI function 1 returned 1", terminal.Connect("B").ToString());
            }
        }

        [Fact]
        public void CursorIsReadAndMoved()
        {
            using (ClassMain terminal = Connected())
            {
                // The cursor starts at column 13 of row 3, shown as (x,y) after a space.
                Assert.Equal(" (13,3)", terminal.GetCursor().ToString());
                Assert.True(terminal.MoveCursor(5, 7).IsSuccess);
                Assert.Equal(" (5,7)", terminal.GetCursor().ToString());
                // Rows count from 1, so (7 - 1) * 80 + 5 = 485.
                Assert.Equal(485, terminal.CalculatePosition(5, 7));
            }
        }

        [Fact]
        public void TextIsReadAtPositionAreaAndScreen()
        {
            using (ClassMain terminal = Connected())
            {
                Assert.Equal("Customer:", terminal.GetTextPosition(3, 3, 9).Result);
                // A length of 0 reads to the end of the row, which from column 3 is 80 - 3 + 1 =
                // 78 characters.
                Assert.Equal("PF3=Exit  PF12=Cancel  ENTER=Save        Page: ___ of 3".PadRight(78), terminal.GetTextPosition(3, 24, 0).Result);
                string nl = Environment.NewLine;
                // Columns 3 to 11 of rows 3 to 5 give three 9-character lines, each followed by a
                // newline.
                Assert.Equal("Customer:" + nl + new string(' ', 9) + nl + "Name    :" + nl, terminal.GetScreenArea(3, 3, 11, 5).Result);
                string[] screen = terminal.GetFullScreenArea().Result.Split(nl);
                // Each of the 24 rows ends with a newline, so splitting leaves an empty 25th
                // element.
                Assert.Equal(25, screen.Length);
                Assert.Equal(File.ReadAllLines(Path.Combine(Stubs, "screen.txt"))[2].PadRight(80), screen[2]);
                // Corners given in reverse order are refused.
                Assert.Equal("ERROR: (0) Incorrect postition", terminal.GetScreenArea(11, 5, 3, 3).ToString());
            }
        }

        [Fact]
        public void TextIsWrittenAtPosition()
        {
            using (ClassMain terminal = Connected())
            {
                Assert.True(terminal.SetTextPosition(13, 3, "12345").IsSuccess);
                // Only five characters are written, and the other five of the ten keep the field's
                // '_' fill.
                Assert.Equal("12345_____", terminal.GetTextPosition(13, 3, 10).Result);
            }
        }

        [Fact]
        public void FieldIsReadAtPositionCursorAndBetweenLabels()
        {
            using (ClassMain terminal = Connected())
            {
                // (20,3) lies in the field starting at column 13, which holds only '_', so its
                // value is empty.
                Assert.Equal("", terminal.GetFieldPosition(20, 3).Result);
                terminal.SetTextPosition(13, 3, "C42*7");
                // The '*' ends the value, so C42*7 reads as C42.
                Assert.Equal("C42", terminal.GetFieldPosition(20, 3).Result);
                Assert.Equal("C42", terminal.GetField().Result);
                terminal.SetTextPosition(13, 5, "JOHN");
                Assert.Equal("JOHN", terminal.GetFieldBetween("Name", "Phone:", 0).Result);
                string label = terminal.GetFieldPosition(45, 3).Result;
                // The whole field holding (45,3) comes back from its start and runs on into the
                // following rows up to the Name label.
                Assert.StartsWith("   Status: ACTIVE ", label);
                Assert.EndsWith("  Name    : ", label);
                // A second label that is not on the screen gives Not found.
                Assert.Equal("ERROR: (0) Not found", terminal.GetFieldBetween("Name", "Fax:", 0).ToString());
            }
        }

        [Fact]
        public void FieldIsFilledAtPositionCursorAndBetweenLabels()
        {
            using (ClassMain terminal = Connected())
            {
                Assert.True(terminal.SetFieldPosition(20, 3, "ACME LTD").IsSuccess);
                Assert.True(terminal.SetField("ACME").IsSuccess);
                // ACME plus six '_' shows that the shorter value replaced all of ACME LTD.
                Assert.Equal("ACME______", terminal.GetTextPosition(13, 3, 10).Result);
                Assert.True(terminal.SetFieldBetween("City", "Zip:", 0, "BERN").IsSuccess);
                // (13,7) lies inside the field written between City and Zip:.
                Assert.Equal("BERN", terminal.GetFieldPosition(13, 7).Result);
                // Labels on the last row are found too.
                Assert.True(terminal.SetFieldBetween("Page:", "of", 0, "2").IsSuccess);
                // The field now holds 2 followed by '_' fill and reads back as 2.
                Assert.Equal("2", terminal.GetFieldBetween("Page:", "of", 0).Result);
            }
        }

        [Fact]
        public void WriteOnProtectedTextSendsClearAndFails()
        {
            using (ClassMain terminal = Connected())
            {
                // MARK is written first so that the reload after the failed write can be seen.
                terminal.SetTextPosition(13, 3, "MARK");
                terminal.SetTimeout(1);
                // A write at (3,3), on the label, makes function 33 return 5.
                Assert.Equal("ERROR: (100000) EHLLAPI function 33 returned 5", terminal.SetFieldPosition(3, 3, "X").ToString());
                // Clear made the stand-in load its screen again.
                Assert.Equal("____", terminal.GetTextPosition(13, 3, 4).Result);
            }
        }

        [Fact]
        public void KeysAndControlKeysAreSent()
        {
            using (ClassMain terminal = Connected())
            {
                // In Send Key text '@@' stands for one '@', so A@@1 types A@1 rather than PF1.
                Assert.True(terminal.SendKeys("A@@1").IsSuccess);
                Assert.Equal("A@1", terminal.GetField().Result);
                // Key names match regardless of case, and Tab moves the cursor from (13,3) to
                // (34,3).
                Assert.True(terminal.SendControlKey("tab").IsSuccess);
                Assert.Equal(" (34,3)", terminal.GetCursor().ToString());
            }
        }

        [Fact]
        public void EmptyKeysAndUnknownKeyNameGiveError()
        {
            using (ClassMain terminal = new ClassMain(Library))
            {
                Assert.Equal("ERROR: (0) The input value is empty", terminal.SendKeys("").ToString());
                // An unknown key name maps to an empty key string and is refused like empty input,
                // and neither call starts the helper.
                Assert.Equal("ERROR: (0) The input value is empty", terminal.SendControlKey("NOSUCHKEY").ToString());
                Assert.False(terminal.IsInitialized);
            }
        }

        [Fact]
        public void TextIsAwaitedAtPositionAndInField()
        {
            using (ClassMain terminal = Connected())
            {
                // With match case off, the lower-case text is accepted and the screen's own text
                // is returned.
                Assert.Equal("PF3=Exit", terminal.WaitTextPosition(3, 24, "pf3=exit", false, 1).Result);
                terminal.SetFieldPosition(13, 5, "JOHN SMITH");
                // Field waits match on containment, so SMITH is found inside JOHN SMITH and the
                // whole value is returned.
                Assert.Equal("JOHN SMITH", terminal.WaitFieldPosition(20, 5, "SMITH", true, 1).Result);
            }
        }

        [Fact]
        public void TextThatNeverComesGivesErrorAfterWait()
        {
            using (ClassMain terminal = Connected())
            {
                terminal.SetTimeout(0);
                Stopwatch sw = Stopwatch.StartNew();
                // With match case on, pf3=exit never equals PF3=Exit, so the helper keeps reading
                // until the second passes.
                TerminalResult res = terminal.WaitTextPosition(3, 24, "pf3=exit", true, 1);
                Assert.True(res.IsError);
                Assert.True(sw.Elapsed.TotalSeconds >= 1);
            }
        }

        [Fact]
        public void FailingCallIsRetriedUntilTimeout()
        {
            using (ClassMain terminal = Connected())
            {
                terminal.SetTimeout(2);
                Assert.Equal(2, terminal.Timeout);
                Stopwatch sw = Stopwatch.StartNew();
                // Row 25 is past the 24-row screen, so function 8 returns 7 on every try and the
                // call is repeated for the two seconds set above.
                Assert.Equal("ERROR: (100000) EHLLAPI function 8 returned 7", terminal.GetTextPosition(1, 25, 5).ToString());
                // The upper bound leaves room for the last try and for starting processes.
                Assert.InRange(sw.Elapsed.TotalSeconds, 2, 4);
            }
        }

        [Fact]
        public void DisposeEndsHelperAndNextCallStartsNewOne()
        {
            ClassMain terminal = Connected();
            terminal.Dispose();
            Assert.False(terminal.IsInitialized);
            // Connect starts a new helper and answers with the screen size as (cols,rows).
            Assert.Equal(" (80,24)", terminal.Connect("A").ToString());
            Assert.True(terminal.IsInitialized);
            terminal.Dispose();
        }
    }
}
