using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TerminalHelpers
{
    /// <summary>
    /// Wrapper over the emulator's EHLLAPI library: its hllapi export and the Send Key mnemonics.
    /// </summary>
    static class EhllapiWrapper
    {
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int HllapiFunction(ref int function, byte[] data, ref int length, ref int returnCode);

        private static HllapiFunction Hllapi = null;

        private static readonly Dictionary<string, string> Keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "ENTER", "@E" }, { "CLEAR", "@C" }, { "TAB", "@T" }, { "BACKTAB", "@B" }, { "HOME", "@0" },
            { "END", "@q" }, { "ERASEEOF", "@F" }, { "ERASEINPUT", "@A@F" }, { "DELETE", "@D" },
            { "INSERT", "@I" }, { "BACKSPACE", "@<" }, { "LEFT", "@L" }, { "RIGHT", "@Z" }, { "UP", "@U" },
            { "DOWN", "@V" }, { "NEWLINE", "@N" }, { "RESET", "@R" }, { "PRINT", "@P" },
            { "PF1", "@1" }, { "PF2", "@2" }, { "PF3", "@3" }, { "PF4", "@4" }, { "PF5", "@5" },
            { "PF6", "@6" }, { "PF7", "@7" }, { "PF8", "@8" }, { "PF9", "@9" }, { "PF10", "@a" },
            { "PF11", "@b" }, { "PF12", "@c" }, { "PF13", "@d" }, { "PF14", "@e" }, { "PF15", "@f" },
            { "PF16", "@g" }, { "PF17", "@h" }, { "PF18", "@i" }, { "PF19", "@j" }, { "PF20", "@k" },
            { "PF21", "@l" }, { "PF22", "@m" }, { "PF23", "@n" }, { "PF24", "@o" },
            { "PA1", "@x" }, { "PA2", "@y" }, { "PA3", "@z" }, { "ATTN", "@A@Q" }, { "SYSREQ", "@A@H" }
        };

        internal static bool IsLoaded => Hllapi != null;

        /// <summary>
        /// Send Key mnemonic of a control key name, or "" for an unknown name.
        /// </summary>
        internal static string GetKeys(string controlkey)
        {
            string keys;
            return controlkey != null && Keys.TryGetValue(controlkey, out keys) ? keys : "";
        }

        /// <summary>
        /// Loads the library by its full path and takes its hllapi export.
        /// </summary>
        internal static void Load(string pathDll)
        {
            IntPtr library = NativeLibrary.Load(pathDll);
            Hllapi = Marshal.GetDelegateForFunctionPointer<HllapiFunction>(NativeLibrary.GetExport(library, "hllapi"));
        }

        /// <summary>
        /// Calls hllapi. The position goes in through the return-code argument, which comes back.
        /// </summary>
        internal static int Call(int function, byte[] data, ref int length, int position = 0)
        {
            int returnCode = position;
            Hllapi(ref function, data, ref length, ref returnCode);
            return returnCode;
        }
    }
}
