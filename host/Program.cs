/*
 * Runs as a separate process that serves EHLLAPI calls. Main reads one serialized HA_BASE request
 * per line from the inbound pipe, Execute dispatches it by FunctionNumber, and the serialized
 * answer goes back as one line on the outbound pipe. Function 1000 must come first, because it
 * loads the library and every other request is refused until then. ConnectPS sets ScreenSize,
 * which CopyField uses as its buffer size, so field reads depend on an earlier connect. Numbers
 * 1001 to 1004 chain cursor queries, field copies and polling, and failures and exceptions become
 * error answers while the loop keeps serving.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace TerminalHelpers
{
    /// <summary>
    /// The helper program: answers each HA_BASE line from ClassHostManager with one line, through
    /// the EHLLAPI library.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Characters in the connected presentation space; sizes the Copy Field to String buffer.
        /// </summary>
        private static int ScreenSize = 0;

        /// <summary>
        /// args: the pipe handle to read requests from, then the one to write answers to.
        /// </summary>
        static void Main(string[] args)
        {
            using (StreamReader reader = new StreamReader(new AnonymousPipeClientStream(PipeDirection.In, args[0])))
            using (StreamWriter writer = new StreamWriter(new AnonymousPipeClientStream(PipeDirection.Out, args[1])))
            {
                // Without AutoFlush an answer could stay in the writer's buffer while the other
                // end blocks waiting for it.
                writer.AutoFlush = true;
                string line;
                // The loop ends at end of stream or on a line that is exactly Close, and that line
                // gets no answer.
                while ((line = reader.ReadLine()) != null && line != "Close")
                {
                    writer.WriteLine(Execute(line).Serialize());
                }
            }
        }

        /// <summary>
        /// Does one request and gives its answer.
        /// </summary>
        static HA_BASE Execute(string line)
        {
            try
            {
                HA_BASE request = HA_BASE.Deserialize(line);
                if (request == null) return HA_BASE.Error("Error deserialize");
                // Request 1000 carries the library path in DataString; a path that fails to load
                // throws, and the catch below reports it as an error answer.
                if (request.FunctionNumber == 1000)
                {
                    EhllapiWrapper.Load(request.DataString);
                    return HA_BASE.Success();
                }
                if (!EhllapiWrapper.IsLoaded) return HA_BASE.Error("The EHLLAPI library is not loaded");

                int position = (int)request.PSPosition;
                int length;
                int rc;
                switch (request.FunctionNumber)
                {
                    case 1:
                        return ConnectPS(request.DataString);
                    case 2:
                    case 3:
                    case 15:
                    case 40:
                        // Functions 2, 3, 15 and 40 pass DataString, Length and PSPosition
                        // straight to the library and answer with success or failure only,
                        // carrying no text.
                        byte[] data = Encode(request.DataString);
                        length = (int)request.Length;
                        rc = EhllapiWrapper.Call((int)request.FunctionNumber, data, ref length, position);
                        return Result((int)request.FunctionNumber, rc, "");
                    case 7:
                        rc = QueryCursor(out position);
                        // The cursor position returned by the library is sent back as decimal
                        // text.
                        return Result(7, rc, position.ToString());
                    case 8:
                        return CopyPSToString(position, (int)request.Length);
                    case 34:
                        return GetField(position);
                    case 1002:
                        // A failed cursor query is reported as function 7, and no field is read.
                        rc = QueryCursor(out position);
                        return rc != 0 ? Result(7, rc, "") : GetField(position);
                    case 33:
                        return SetField(position, request.DataString);
                    case 1001:
                        rc = QueryCursor(out position);
                        return rc != 0 ? Result(7, rc, "") : SetField(position, request.DataString);
                    case 1003:
                        // The lambda captures position and request, so each poll repeats the same
                        // read.
                        return Wait(request, () => CopyPSToString(position, (int)request.Length), false);
                    case 1004:
                        return Wait(request, () => GetField(position), true);
                    default:
                        return HA_BASE.Error("Unknown function number " + request.FunctionNumber);
                }
            }
            catch (Exception ex)
            {
                return HA_BASE.Error(ex);
            }
        }

        /// <summary>
        /// Connect PS, then Query Session Status: answers "cols,rows".
        /// </summary>
        static HA_BASE ConnectPS(string sessionID)
        {
            byte[] data = Encode(sessionID);
            int length = data.Length;
            int rc = EhllapiWrapper.Call(1, data, ref length);
            if (rc != 0) return Result(1, rc, "");

            byte[] status = new byte[20];
            // Query Session Status gets the first byte of the session id just connected.
            status[0] = data[0];
            length = 18;
            rc = EhllapiWrapper.Call(22, status, ref length);
            if (rc != 0) return Result(22, rc, "");

            QUERY_SESSION_RESULT session = new QUERY_SESSION_RESULT(status);
            // For an 80 by 24 screen this is 1920, so CopyField's buffer can hold a field as long
            // as the whole screen.
            ScreenSize = session.cols * session.rows;
            return HA_BASE.Success(session.cols + "," + session.rows);
        }

        /// <summary>
        /// Query Cursor Location: the position comes back in the length argument.
        /// </summary>
        static int QueryCursor(out int position)
        {
            position = 0;
            // The one-byte buffer carries no data, because the result arrives in position.
            return EhllapiWrapper.Call(7, new byte[1], ref position);
        }

        static HA_BASE CopyPSToString(int position, int length)
        {
            // The whole buffer is decoded, so the text always has the requested number of
            // characters.
            byte[] data = new byte[length];
            int rc = EhllapiWrapper.Call(8, data, ref length, position);
            return Result(8, rc, Decode(data, data.Length));
        }

        /// <summary>
        /// Copy Field to String: the whole field that holds the position.
        /// </summary>
        static int CopyField(int position, out string field)
        {
            // ScreenSize stays 0 until ConnectPS succeeds, so before a connect this buffer is
            // empty.
            byte[] data = new byte[ScreenSize];
            int length = data.Length;
            int rc = EhllapiWrapper.Call(34, data, ref length, position);
            // On failure the text is empty rather than null, which GetField relies on before it
            // checks rc.
            field = rc == 0 ? Decode(data, length) : "";
            return rc;
        }

        /// <summary>
        /// The field's text up to the first '*' or '_', or to its last character.
        /// </summary>
        static HA_BASE GetField(int position)
        {
            string field;
            int rc = CopyField(position, out field);
            // For example, a field holding C42*7 and then '_' fill gives end 3 and the answer C42,
            // and a field of only '_' gives "".
            int end = field.IndexOfAny(new[] { '*', '_' });
            return Result(34, rc, end < 0 ? field : field.Substring(0, end));
        }

        /// <summary>
        /// Replaces the field's value: the positions after text show '_'.
        /// </summary>
        static HA_BASE SetField(int position, string text)
        {
            string field;
            int rc = CopyField(position, out field);
            if (rc != 0) return Result(34, rc, "");

            // For example, in a ten-character field ACME becomes ACME plus six '_', so a shorter
            // value also blanks the rest of an older, longer one.
            byte[] data = Encode(text.PadRight(field.Length, '_'));
            int length = data.Length;
            rc = EhllapiWrapper.Call(33, data, ref length, position);
            return Result(33, rc, "");
        }

        /// <summary>
        /// Reads again and again until the text is there or TimeoutSec seconds pass.
        /// </summary>
        static HA_BASE Wait(HA_BASE request, Func<HA_BASE> read, bool contains)
        {
            // With MatchCase false, pf3=exit equals PF3=Exit.
            StringComparison comparison = request.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            Stopwatch sw = Stopwatch.StartNew();
            while (true)
            {
                HA_BASE res = read();
                if (res.IsError) return res;
                // Field waits (1004) accept the text anywhere in the field, while position waits
                // (1003) need the read text to equal it exactly.
                if (contains ? res.DataString.IndexOf(request.DataString, comparison) >= 0 : string.Equals(res.DataString, request.DataString, comparison)) return res;
                // The timeout is checked only after a read, so a TimeoutSec of 0 still reads once;
                // otherwise reads repeat about every 100 ms.
                if (sw.Elapsed.TotalSeconds >= request.TimeoutSec) return HA_BASE.Error("Text \"" + request.DataString + "\" not found in " + request.TimeoutSec + " s");
                Thread.Sleep(100);
            }
        }

        static HA_BASE Result(int function, int rc, string text)
        {
            // For example, rc 1 from function 7 gives the error text EHLLAPI function 7 returned
            // 1.
            if (rc != 0) return HA_BASE.FromResult((uint)rc, "EHLLAPI function " + function + " returned " + rc);
            return HA_BASE.Success(text);
        }

        /// <summary>
        /// Latin-1 maps each character to one byte, so byte counts match character counts; null is
        /// sent as no bytes.
        /// </summary>
        static byte[] Encode(string text) => Encoding.Latin1.GetBytes(text ?? "");

        static string Decode(byte[] data, int length) => Encoding.Latin1.GetString(data, 0, Math.Min(length, data.Length));
    }
}
