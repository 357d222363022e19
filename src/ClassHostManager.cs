/*
 * Starts a helper host process and talks to it over a pair of anonymous pipes, one line of JSON
 * per message. Connect first closes any earlier link, then launches the host with both client pipe
 * handles as arguments and sends an initialize request naming a DLL path. After that,
 * SendMessageAndWait does one blocking request-and-reply round trip per call. The five pipe and
 * stream fields are shared state: they are null before Connect and after Disconnect, so messages
 * can only be sent in between. Dispose just runs Disconnect.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;

namespace TerminalHelpers
{
    class ClassHostManager : IDisposable
    {
        /// <summary>
        /// True only when both pipes exist and report connected; after Disconnect the fields are
        /// null, so this is false.
        /// </summary>
        public bool IsConnected => (PipeSender != null && PipeSender.IsConnected && PipeReceiver != null && PipeReceiver.IsConnected);
        private string FullPathHost = "";
        private AnonymousPipeServerStream PipeSender = null;
        private AnonymousPipeServerStream PipeReceiver = null;
        private StreamWriter PipeSenderStream = null;
        private StreamReader PipeReceiverStream = null;
        /// <summary>
        /// Create Host process and performs the handshake
        /// </summary>
        /// <param name="pathDll"></param>
        /// <returns></returns>
        internal HA_BASE Connect(string pathDll)
        {
            try
            {
                Disconnect();
                string thisassembly = Assembly.GetExecutingAssembly().Location;
                // The host executable is looked up in the same directory as this assembly, not on
                // the PATH.
                FullPathHost = Path.Combine(Path.GetDirectoryName(thisassembly), "TerminalHelpers.Host.exe");
                PipeSender = new AnonymousPipeServerStream(PipeDirection.Out, HandleInheritability.Inheritable);
                PipeReceiver = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable);
                // The host receives its reading handle first and its writing handle second; only
                // the order of the two arguments tells them apart.
                string parmsend = PipeSender.GetClientHandleAsString();
                string parmrecv = PipeReceiver.GetClientHandleAsString();
                ProcessStartInfo start = new ProcessStartInfo(FullPathHost, parmsend + " " + parmrecv);
                start.UseShellExecute = false;
                using Process process = Process.Start(start);
                // Closing our copies of the client handles after the host has inherited them
                // leaves the host as their only holder, so a host exit shows up here as a broken
                // pipe.
                PipeSender.DisposeLocalCopyOfClientHandle();
                PipeReceiver.DisposeLocalCopyOfClientHandle();
                PipeSenderStream = new StreamWriter(PipeSender);
                // Without AutoFlush the request could stay in the writer's buffer while ReadLine
                // in SendMessageAndWait waits for a reply.
                PipeSenderStream.AutoFlush = true;
                PipeReceiverStream = new StreamReader(PipeReceiver);
                // The handshake result is the host's reply to the initialize request, or an error
                // object if the round trip fails.
                return SendMessageAndWait(new HA_HOST_INITIALIZE(pathDll));
            }
            catch (Exception ex)
            {
                return HA_BASE.Error(ex);
            }
        }

        /// <summary>
        /// Sends a message to Host and waits for the response
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public HA_BASE SendMessageAndWait(HA_BASE message)
        {
            try
            {
                string sP = message.Serialize();
                PipeSenderStream.WriteLine(sP);
                // Blocks, with no timeout, until the host writes a complete line.
                string sR = PipeReceiverStream.ReadLine();
                // The reply is always a plain HA_BASE, never the subclass that was sent.
                HA_BASE response = HA_BASE.Deserialize(sR);
                if (response == null)
                    return HA_BASE.Error("Error deserialize");
                return response;
            }
            catch (IOException)
            {
                // A broken pipe maps to ReturnCode 100001, which callers can test with IsIOError.
                return HA_BASE.IOError();
            }
            catch (Exception ex)
            {
                // Calling before Connect lands here with ReturnCode 100000, because the stream
                // fields are still null.
                return HA_BASE.Error(ex);
            }
        }

        /// <summary>
        /// Ends pipes and host
        /// </summary>
        internal void Disconnect()
        {
            try
            {
                if (PipeSenderStream != null)
                {
                    // Plain "Close" text, not JSON, is written before the writer is closed.
                    // A host that has already exited breaks the pipe; the closes below still run.
                    try
                    {
                        PipeSenderStream.WriteLine("Close");
                        PipeSenderStream.Close();
                    }
                    catch (IOException)
                    {
                    }
                    PipeSenderStream = null;
                }
                // Each field is set to null once closed, so a second call to Disconnect, as made
                // by Connect and Dispose, does nothing more.
                if (PipeSender != null)
                {
                    PipeSender.Close();
                    PipeSender = null;
                }
                if (PipeReceiverStream != null)
                {
                    PipeReceiverStream.Close();
                    PipeReceiverStream = null;
                }
                if (PipeReceiver != null)
                {
                    PipeReceiver.Close();
                    PipeReceiver = null;
                }
            }
            catch
            {
            }
        }

        public void Dispose()
        {
            Disconnect();
        }
    }
}
