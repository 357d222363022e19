using System;

namespace TerminalHelpers
{
    /// <summary>
    ///     Обёртка результата работы соединения
    /// </summary>
    public class TerminalResult
    {
        /// <summary>
        ///     Признак ошибки работы
        /// </summary>
        public bool IsError { get; set; } = false;

        /// <summary>
        ///     Сообщение об ошибке работы
        /// </summary>
        public string ErrorMessage { get; set; } = "";

        /// <summary>
        ///     Код ошибки работы
        /// </summary>
        public uint ErrorCode { get; set; } = 0;

        /// <summary>
        ///     Результат выполнения операции
        /// </summary>
        public string Result { get; set; } = "";

        /// <summary>
        ///     Дополнительное свойство вернувшееся после успешного выполнения операции
        /// </summary>
        public int ParamX { get; set; } = 0;

        /// <summary>
        ///     Дополнительное свойство вернувшееся после успешного выполнения операции
        /// </summary>
        public int ParamY { get; set; } = 0;

        /// <summary>
        ///     Результат успешного выполнения операции
        /// </summary>
        public bool IsSuccess { get { return !IsError; } }


        /// <summary>
        ///   Результат выполнения обёртки 
        /// </summary>
        /// <returns>Текстовое представление результата выполнения всех вызовов</returns>
        public override string ToString()
         {
             if (IsError) return string.Format("ERROR: ({0}) {1}", ErrorCode, ErrorMessage);

             string resvalue = Result??"";
             // Coordinates are appended only when either one is positive, so a result at (0,0)
             // prints just the text. An empty Result with (5,3) prints " (5,3)".
             if (ParamX > 0 || ParamY > 0)
             {
                 resvalue += string.Format(" ({0},{1})", ParamX, ParamY);
             }

             return resvalue;
         }

        internal static TerminalResult Success()
        {
            return new TerminalResult();
        }
         internal static TerminalResult Error(HA_BASE resultbase)
         {
             // A null input still yields an error, with ErrorCode left at 0.
             if (resultbase == null) return new TerminalResult { IsError = true, ErrorMessage = "Parameters is null" };

             // The host return code is copied only for error results.
             if (resultbase.IsError) return new TerminalResult { IsError = true, ErrorCode = resultbase.ReturnCode, ErrorMessage = resultbase.ToString() };

             // A non-error input yields a non-error result despite the method name. Only the
             // message is filled.
             return new TerminalResult { IsError = false, ErrorMessage = resultbase.ToString() };
         }

        internal static TerminalResult Error(Exception ex)
        {
            // Only the message is kept, and ErrorCode stays 0.
            return Error(ex.Message);
        }

         internal static TerminalResult Error(string text)
         {
            return new TerminalResult { IsError = true, ErrorMessage = text};
         }


         internal static TerminalResult Success(int paramX, int paramY)
         {
             // Result stays empty. Callers read the values from ParamX and ParamY.
             return new TerminalResult { ParamX = paramX, ParamY= paramY };
         }

         internal static TerminalResult Success(string data)
         {
            return new TerminalResult { Result = data };
         }
    }
}
