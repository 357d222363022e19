/*
 * Defines the one flat message shape used in both directions. Every request subclass only fills in
 * these properties, and JSON serialization turns a message into one line for the pipe. ReturnCode
 * 0 means success, and the factory helpers build replies with 100000 for general errors and 100001
 * for pipe I/O errors.
 */
using Newtonsoft.Json;
using System;


namespace TerminalHelpers
{
    public class HA_BASE
    {
        public uint FunctionNumber { get; set; } = 0;
        public string DataString { get; set; } = "";
        public uint Length { get; set; } = 0;
        public uint PSPosition { get; set; } = 0;
        public uint ReturnCode { get; set; } = 0;
        public bool MatchCase { get; set; } = false;
        public int TimeoutSec { get; set; } = 0;
        /// <summary>
        /// The computed flags are marked JsonIgnore so that only stored properties travel over the
        /// pipe.
        /// </summary>
        [JsonIgnore]
        public bool IsError => ReturnCode != 0;
        [JsonIgnore]
        public bool IsIOError => ReturnCode == 100001;
        [JsonIgnore]
        public bool IsSuccess => ReturnCode == 0;
        internal string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// Any parse failure returns null instead of throwing, and SendMessageAndWait turns that
        /// null into an error reply.
        /// </summary>
        internal static HA_BASE Deserialize(string jsontext)
        {
            try
            {
                return JsonConvert.DeserializeObject<HA_BASE>(jsontext);
            }
            catch
            {
                return null;
            }
        }
        public override string ToString()
        {
            // Return code 1 gets this fixed message instead of DataString.
            if (ReturnCode == 1)
                return "Your program is not connected to a host session.";
            return DataString ?? "";
        }
        internal static HA_BASE Error(Exception ex)
        {
            return new HA_BASE() { ReturnCode = 100000, DataString = ex.Message };
        }
        internal static HA_BASE Error(string text)
        {
            return new HA_BASE() { ReturnCode = 100000, DataString = text };
        }
        internal static HA_BASE Success(string text = "") => new HA_BASE() { ReturnCode = 0, DataString = text };
        internal static HA_BASE IOError()
        {
            return new HA_BASE() { ReturnCode = 100001 };
        }
        internal static HA_BASE FromResult(uint result, string textError)
        {
            // A zero result gives success with an empty DataString and drops textError; for
            // example, FromResult(5, "x") keeps both 5 and "x".
            if (result == 0)
                return Success("");
            return new HA_BASE() { ReturnCode = result, DataString = textError };
        }
        internal HA_BASE Copy()
        {
            return new HA_BASE()
            {
                DataString = string.Copy(DataString),
                FunctionNumber = FunctionNumber,
                Length = Length,
                PSPosition = PSPosition,
                ReturnCode = ReturnCode,
                MatchCase = MatchCase,
                TimeoutSec = TimeoutSec
            };
        }

    }
}
