using System;
using System.Diagnostics;
using System.Text;

namespace TerminalHelpers
{ 
    /// <summary>
    /// Главный класс терминального доступа
    /// </summary>
    public class ClassMain : IDisposable
    {
        /// <summary>
        /// Флаг инициализации ЕHLLAPI
        /// </summary>
        public bool IsInitialized
        {
          // True only while a host manager exists and reports a live connection. Dispose clears
          // the manager, so this becomes false until the next Initialize.
          get
          {
            return ((cHostManager != null) && (cHostManager.IsConnected));
          }
        }

        /// <summary>
        ///     Кол-во колонок экрана тер. сессии
        /// </summary>
        public int Cols { get; set; } = 0;

        /// <summary>
        ///     Кол-во строк экрана тер. сессии
        /// </summary>
        public int Rows { get; set; } = 0;

        /// <summary>
        ///     Таймаут при выполнении команды
        /// </summary>
        public int Timeout { get; set; } = 10;

        private string FullPathDll = "";

        ClassHostManager cHostManager = null;
        
        /// <summary>
        /// Конструктор основного класса для терминального доступа
        /// </summary>
        /// <param name="pathDll">Полный путь до dll ehllapi</param>
        public ClassMain(string pathDll)
        {
            FullPathDll = pathDll;
        }


        /// <summary>
        ///     Процедура инициализации класса с ehllapi
        /// </summary>
        /// <returns>Результат выполнения процедуры</returns>
        public TerminalResult Initialize()
        {
            try
            {
                if (IsInitialized) return TerminalResult.Success();

                // Drops a manager that exists but has lost its connection before a new one is
                // created, so at most one manager is held at a time.
                Dispose();

                cHostManager = new ClassHostManager();

                HA_BASE resConnection = cHostManager.Connect(FullPathDll);
                if (resConnection.IsError) return TerminalResult.Error(resConnection);

                return TerminalResult.Success();
            }
            catch (Exception ex)
            {
                return TerminalResult.Error(ex);
            }

        }


        /// <summary>
        ///     Процедура подключения к терминальной сессии
        /// </summary>
        /// <param name="sessionID">ID сессии</param>
        /// <returns>Результат выполнения процедуры</returns>
        public TerminalResult Connect(string sessionID)
        {
            try
            {
                HA_CONNECT_PS queryConnectPS = new HA_CONNECT_PS(sessionID);
                HA_BASE res = ProcessedMessage(queryConnectPS);

                if (res.IsError) return TerminalResult.Error(res);

                // The reply is expected as "cols,rows". With fewer than two parts, Cols and Rows
                // keep their previous values, which are 0 before the first successful connect. A
                // non-numeric part throws and is returned as an error.
                string[] resparts = res.DataString.Split(',');
                if (resparts.Length >= 2)
                {
                    Cols = Convert.ToInt32(resparts[0]);
                    Rows = Convert.ToInt32(resparts[1]);
                }

                // Screen width goes into ParamX and screen height into ParamY.
                return TerminalResult.Success(Cols,Rows); 
            }
            catch (Exception ex)
            {
                return TerminalResult.Error(ex);
            }
        }

        /// <summary>
        ///     Процедура отключения от терминальной сессии
        /// </summary>
        /// <returns>Результат выполнения процедуры</returns>
        public TerminalResult Disconnect()
        {
            try
            {
                HA_DISCONNECT_PS queryDisconnect = new HA_DISCONNECT_PS();
                HA_BASE res = ProcessedMessage(queryDisconnect);
                if (res.IsError) return TerminalResult.Error(res);

                return TerminalResult.Success(); 
            }
            catch (Exception ex)
            {
                return TerminalResult.Error(ex);
            }
        }

        /// <summary>
        ///     Процедура установки времени ожидания выполнения норм. операций
        /// </summary>
        /// <param name="timeoutSec">Таймаут в секундах</param>
        public void SetTimeout(int timeoutSec)
        {
            Timeout = timeoutSec;
        }

        /// <summary>
        ///     Процедура получения позиции курсора
        /// </summary>
        /// <returns>Результат выполнения процедуры</returns>
        public TerminalResult GetCursor()
        {
            try
            {
                // Запрос на получение позиции курсора
                HA_QUERY_CURSOR_LOC queryGetCursor = new HA_QUERY_CURSOR_LOC();
                HA_BASE res = ProcessedMessage(queryGetCursor);

                // Проверка на ошибку запроса
                if (res.IsError) return TerminalResult.Error(res);

                string resdata = res.DataString;
                // Получение позиции курсора в формате number
                int curpos = Convert.ToInt32(resdata);

                // Stays (0,0) until Connect has set the screen size, so Cols is never used as a
                // zero divisor.
                int x = 0;
                int y = 0;
                if (Cols > 0 && Rows > 0)
                {
                    // The host reports a 1-based linear offset. Less one, the quotient is the
                    // zero-based row and the remainder the zero-based X. With Cols=80 and offset
                    // 165, this gives y=3 and x=5, and CalculatePosition(5,3) maps back to 165;
                    // offset 160 gives y=2 and x=80.
                    y = Math.DivRem(curpos - 1, Cols, out x);
                    x++;
                    y++;
                }

                return TerminalResult.Success(x, y);

            }
            catch (Exception ex)
            {
                return TerminalResult.Error(ex);
            }
        }

        /// <summary>
        ///     Процедура перемещения к указанной позиции
        /// </summary>
        /// <param name="toX">Координата X</param>
        /// <param name="toY">Координата Y</param>
        /// <returns>Результат выполнения процедуры</returns>
        public TerminalResult MoveCursor(int toX, int toY)
        {
            try
            {
                int position = CalculatePosition(toX, toY);

                HA_SET_CURSOR querySetCursor = new HA_SET_CURSOR(position);
                HA_BASE res = ProcessedMessage(querySetCursor);

                if (res.IsError) return TerminalResult.Error(res);

                return TerminalResult.Success(); 
            }
            catch (Exception ex)
            {
                return TerminalResult.Error(ex);
            }
        }

        /// <summary>
        ///     Процедура получения тектового значения с указанной позиции
        /// </summary>
        /// <param name="fromX">Начальная позиция по X</param>
        /// <param name="fromY">Начальная позиция по Y</param>
        /// <param name="length">Длина</param>
        /// <returns>Результат выполнения процедуры</returns>
        public TerminalResult GetTextPosition(int fromX, int fromY, int length)
        {
            try
            {
                int position = CalculatePosition(fromX, fromY);
                // A length of 0 reads to the end of the row. With Cols=80 and fromX=10, the length
                // is 71.
                if (length == 0)
                {
                   length = Cols - fromX + 1;
                }

                HA_COPY_PS_TO_STR queryCopyPS = new HA_COPY_PS_TO_STR(position, length);
                HA_BASE res = ProcessedMessage(queryCopyPS);

                if (res.IsError) return TerminalResult.Error(res);

                return TerminalResult.Success(res.DataString);
            }
            catch (Exception ex)
            {
                return TerminalResult.Error(ex);
            }

        }

        /// <summary>
        ///     Процедура получения тектового значения с указанной позиции. Текст берётся по полю до знака '*' или '_' или до последнего символа
        /// </summary>
        /// <param name="fromX">Начальная позиция по X</param>
        /// <param name="fromY">Начальная позиция по Y</param>
        /// <returns>Результат выполнения процедуры</returns>
        public TerminalResult GetFieldPosition(int fromX, int fromY)
        {
            try
            {
                int position = CalculatePosition(fromX, fromY);

                HA_COPY_FIELD_TO_STR queryCopyFld = new HA_COPY_FIELD_TO_STR(position);
                HA_BASE res = ProcessedMessage(queryCopyFld);

                if (res.IsError) return TerminalResult.Error(res);

                return TerminalResult.Success(res.DataString);
            }
            catch (Exception ex)
            {
                return TerminalResult.Error(ex);
            }

        }
        /// <summary>
        ///     Процедура ввода текстового значения в указанную позицию
        /// </summary>
        /// <param name="fromX">Начальная позиция по X</param>
        /// <param name="fromY">Начальная позиция по Y</param>
        /// <param name="text">Текст добавляемый в терминал</param>
        /// <returns>Результат выполнения процедуры</returns>
        public TerminalResult SetTextPosition(int fromX, int fromY, string text)
        {
            try
            {
                int position = CalculatePosition(fromX, fromY);

                HA_COPY_STR_TO_PS queryCopyValue = new HA_COPY_STR_TO_PS(position, text); 

                HA_BASE res = ProcessedMessage(queryCopyValue);

                if (res.IsError) return TerminalResult.Error(res);

                return TerminalResult.Success(res.DataString);
            }
            catch (Exception ex)
            {
                return TerminalResult.Error(ex);
            }

        }


        /// <summary>
        ///     Процедура ввода текстового значения в указанную позицию с заменой значения, до знака '*' или '_' или текущей позиции курсора
        /// </summary>
        /// <param name="fromX">Начальная позиция по X</param>
        /// <param name="fromY">Начальная позиция по Y</param>
        /// <param name="text">Текст добавляемый в терминал</param>
        /// <returns>Результат выполнения процедуры</returns>
        public TerminalResult SetFieldPosition(int fromX, int fromY, string text)
        {
            try
            {
                int position = CalculatePosition(fromX, fromY);

                HA_COPY_STR_TO_FIELD querySetFld = new HA_COPY_STR_TO_FIELD(position, text);

                HA_BASE res = ProcessedMessage(querySetFld);

                if (res.IsError) return TerminalResult.Error(res);

                return TerminalResult.Success(res.DataString);
            }
            catch (Exception ex)
            {
                return TerminalResult.Error(ex);
            }

        }

        /// <summary>
        ///     Процедура ввода текстового значения в текущую позицию с заменой значения
        /// </summary>
        /// <param name="text">Текст добавляемый в терминал</param>
        /// <returns>Результат выполнения процедуры</returns>
        public TerminalResult SetField(string text)
        {
            try
            {

                HA_HOST_SET_FIELD querySetFld = new HA_HOST_SET_FIELD(text); 

                HA_BASE res = ProcessedMessage(querySetFld);

                if (res.IsError) return TerminalResult.Error(res);

                return TerminalResult.Success(res.DataString);
            }
            catch (Exception ex)
            {
                return TerminalResult.Error(ex);
            }
        }

        /// <summary>
        ///     Процедура ввода текстового значения с заменой заполняемого поля между двумя текстами 
        /// </summary>
        /// <param name="text_from">Текст с которого ведётся поиск 1ой части</param>
        /// <param name="text_to">Текст с которого ведётся поиск 2ой части</param>
        /// <param name="index">Индекс кол-ва найденного результата (0 - первый полученный ответ)</param>
        /// <param name="value">Значение вводимое в указанную позицию</param>
        /// <returns>Результат выполнения процедуры</returns>
        public TerminalResult SetFieldBetween(string text_from, string text_to, int index, string value)
        {
            try
            {
                int posY = 1;
                // Each row is read whole and searched with the first occurrence of text_from only.
                // index therefore counts matching rows, not matches within a row.
                while (posY <= Rows)
                {
                    // Формирование строки полученной с терминала
                    TerminalResult resline = GetTextPosition(1, posY, Cols);
                    if (resline.IsError) return resline;
                    string line = resline.Result;

                    // Поиск 1 ой части
                    int posX = string.IsNullOrEmpty(text_from) ? 0 : line.IndexOf(text_from);

                    if (posX >= 0)
                    {
                        if (index > 0)
                        {
                            index--;
                        }
                        else
                        {
                            // Добавление кол-ва символов уже найденного кода к строке
                            posX += text_from.Length;
                            // An empty text_to means up to the end of the line. If text_to is
                            // missing on the chosen row, the scan moves on with index still at 0,
                            // and the next matching row is used.
                            int posToX = string.IsNullOrEmpty(text_to) ? line.Length : line.IndexOf(text_to, posX);
                            if (posToX >= 0)
                            {
                                // Targets the middle of the gap between the two labels, so the
                                // position falls inside the field rather than on a label edge.
                                // After text_from ends at 10 and text_to starts at 30, the target
                                // is 20.
                                int modifPosX = posX + (posToX - posX) / 2;
                                return SetFieldPosition(modifPosX, posY, value);
                            }
                        }
                    }
                    posY++;
                }
                // Also returned when the screen size is unknown (Rows=0), because no row is read.
                return TerminalResult.Error("Not found");
            }
            catch (Exception ex)
            {
                return TerminalResult.Error(ex);
            }
        }

        /// <summary>
        ///     Процедура получения текстового значения из текущей позиции
        /// </summary>
        /// <returns>Результат выполнения процедуры</returns>
        public TerminalResult GetField()
        {
            try
            {
                HA_HOST_GET_FIELD queryHostGetField = new HA_HOST_GET_FIELD();
                HA_BASE resultQuery = ProcessedMessage(queryHostGetField);

                if (resultQuery.IsError) return TerminalResult.Error(resultQuery);

                return TerminalResult.Success(resultQuery.DataString); 
            }
            catch (Exception ex)
            {
                return TerminalResult.Error(ex);
            }
        }


        /// <summary>
        ///     Процедура получения текстового значения поля между двумя текстами 
        /// </summary>
        /// <param name="text_from">Текст с которого ведётся поиск 1ой части</param>
        /// <param name="text_to">Текст с которого ведётся поиск 2ой части</param>
        /// <param name="index">Индекс кол-ва найденного результата (0 - первый полученный ответ)</param>
        /// <returns>Результат выполнения процедуры</returns>
        public TerminalResult GetFieldBetween(string text_from, string text_to, int index)
        {
            try
            {
                int posY = 1;
                while (posY <= Rows)
                {
                    // Формирование строки полученной с терминала
                    TerminalResult resline = GetTextPosition(1, posY, Cols);
                    if (resline.IsError) return resline;
                    string line = resline.Result;

                    // Поиск 1 ой части
                    int posX = string.IsNullOrEmpty(text_from) ? 0 : line.IndexOf(text_from);

                    if (posX >= 0)
                    {
                        if (index > 0)
                        {
                            index--;
                        }
                        else
                        {
                            // Добавление кол-ва символов уже найденного кода к строке
                            posX += text_from.Length;
                            int posToX = string.IsNullOrEmpty(text_to) ? line.Length : line.IndexOf(text_to, posX);
                            if (posToX >= 0)
                            {
                                int modifPosX = posX + (posToX - posX) / 2;
                                return GetFieldPosition(modifPosX, posY);
                            }
                        }
                    }
                    posY++;
                }
                return TerminalResult.Error("Not found");
            }
            catch (Exception ex)
            {
                return TerminalResult.Error(ex);
            }
        }

        /// <summary>
        ///  Процедура получения значения всего экрана терминала
        /// </summary>
        /// <returns>Результат выполнения процедуры</returns>
        public TerminalResult GetFullScreenArea()
        {
            return GetScreenArea(1, 1, Cols, Rows);
        }


        /// <summary>
        ///     Процедура получения значения экрана терминала с указанными границами
        /// </summary>
        /// <param name="fromX">Начальная позиция по X</param>
        /// <param name="fromY">Начальная позиция по Y</param>
        /// <param name="toX">Конечная позиция по X</param>
        /// <param name="toY">Конечная позиция по Y</param>
        /// <returns>Результат выполнения процедуры</returns>
        public TerminalResult GetScreenArea(int fromX,int fromY,int toX,int toY)
        {
            try
            {
                // All zeros is shorthand for the whole screen. GetFullScreenArea passes
                // (1,1,Cols,Rows), so this shortcut cannot recurse back into itself.
                if (fromX == 0 && fromY == 0 && toX == 0 && toY == 0) return GetFullScreenArea();

                int startPos = CalculatePosition(fromX, fromY);
                int endPos = CalculatePosition(toX, toY);

                // Before Connect, the full screen is (1,1,0,0), which gives startPos=1 and
                // endPos=0, so it ends here as an error.
                if (startPos < 0 ||startPos >= endPos) return TerminalResult.Error("Incorrect postition");

                StringBuilder sbResult = new StringBuilder();
                
                // Rows are inclusive at both ends, and each row is followed by a line break.
                // fromX=1 and toX=80 read 80 characters per row.
                for (int row = fromY; row <= toY; row++) {
                    TerminalResult resreadrow = GetTextPosition(fromX, row, toX - fromX + 1);
                    if (resreadrow.IsError) return resreadrow;
                    sbResult.AppendLine(resreadrow.Result);
                };

                return TerminalResult.Success(sbResult.ToString());
            }
            catch (Exception ex)
            {
                return TerminalResult.Error(ex);
            }

        }

        /// <summary>
        /// Процедура передачи нажатия клавиши в терминал
        /// </summary>
        /// <param name="keys">Нажатая клавиша</param>
        /// <returns>Результат выполнения процедуры</returns>
        public TerminalResult SendKeys(string keys)
        {
            try
            {
                // Empty input is rejected before any host call. Null throws and comes back as an
                // error from the catch.
                if (keys.Length == 0) return TerminalResult.Error("The input value is empty");

                HA_SENDKEY querySendKeys = new HA_SENDKEY(keys);
                HA_BASE res = ProcessedMessage(querySendKeys);

                if (res.IsError) return TerminalResult.Error(res);
                return TerminalResult.Success(res.DataString);
            }
            catch (Exception ex)
            {
                return TerminalResult.Error(ex);
            }
        }

        public TerminalResult SendControlKey(string controlkey)
        {
            // The translated value still passes through SendKeys, so an empty translation is
            // reported as an error.
            string keySend = EhllapiWrapper.GetKeys(controlkey);
            return SendKeys(keySend);
        }

        /// <summary>
        /// Процедура ожидания появления текстового значения с указанной позиции
        /// </summary>
        /// <param name="fromX">Начальная позиция по X</param>
        /// <param name="fromY">Начальная позиция по Y</param>
        /// <param name="text">Искомое значение</param>
        /// <param name="matchCase">Поиск с учётом регистра</param>
        /// <param name="timeoutSec">Таймаут ожидания выполнения</param>
        /// <returns>Результат выполнения процедуры</returns>
        public TerminalResult WaitTextPosition(int fromX, int fromY, string text, bool matchCase, int timeoutSec)
        {
            try
            {
                int position = CalculatePosition(fromX, fromY);

                 HA_HOST_WAIT_STR_POS queryWaitTextPosition = new HA_HOST_WAIT_STR_POS(position, text, matchCase, timeoutSec); 

                // The host waits up to timeoutSec, while ProcessedMessage separately repeats a
                // failed wait until Timeout has passed. The total time can therefore exceed either
                // value.
                HA_BASE res = ProcessedMessage(queryWaitTextPosition);

                if (res.IsError) return TerminalResult.Error(res);

                return TerminalResult.Success(res.DataString);
            }
            catch (Exception ex)
            {
                return TerminalResult.Error(ex);
            }
        }

        /// <summary>
        /// Процедура ожидания появления текстового значения в указанное поле
        /// </summary>
        /// <param name="fromX">Позиция X</param>
        /// <param name="fromY">Позиция Y</param>
        /// <param name="text">Искомое значение</param>
        /// <param name="matchCase">Поиск с учётом регистра</param>
        /// <param name="timeoutSec">Таймаут ожидания выполнения</param>
        /// <returns>Результат выполнения процедуры</returns>
        public TerminalResult WaitFieldPosition(int fromX, int fromY, string text, bool matchCase, int timeoutSec)
        {
            try
            {
                int position = CalculatePosition(fromX, fromY);

                HA_HOST_WAIT_FIELD_POS queryWaitFieldPosition = new HA_HOST_WAIT_FIELD_POS(position, text, matchCase, timeoutSec);

                HA_BASE res = ProcessedMessage(queryWaitFieldPosition);

                if (res.IsError) return TerminalResult.Error(res);

                return TerminalResult.Success(res.DataString);
            }
            catch (Exception ex)
            {
                return TerminalResult.Error(ex);
            }
        }

        /// <summary>
        ///     Процедура расчёта указанной позиции по отношению ко всей длине экрана сессии
        /// </summary>
        /// <param name="toX">Координата X</param>
        /// <param name="toY">Координата Y</param>
        /// <returns>Позиция указанной текущей позиции из всего экрана сессии</returns>
        public int CalculatePosition(int toX, int toY)
        {
            // Y is 1-based and X is added as given, with no range check. With Cols=80, (10,3)
            // gives 2*80+10=170. With Cols=0, the result is just toX.
            toY--;
            return toY * Cols + toX;
        }

        /// <summary>
        ///     Процедура обработки сообщений. Вкл. при необходимости переподключение, ожидание
        /// </summary>
        /// <param name="message">Сообщение от терминала</param>
        /// <returns>Результат выполнения процедуры</returns>
        HA_BASE ProcessedMessage(HA_BASE message)
        {
            // Runs before every request, so a dropped session is re-established before sending.
            TerminalResult iscon = Initialize();
            if (iscon.IsError) return HA_BASE.Error(iscon.ErrorMessage);

            Stopwatch sw = Stopwatch.StartNew();
            string strerror = "";

            HA_BASE resBaseSendAndWait;
            while (true)
            {
                resBaseSendAndWait = cHostManager.SendMessageAndWait(message);
                
                // Проверка на отошедшее соединение
                if (resBaseSendAndWait.IsIOError)
                {
                    // After a lost connection, the request is reinitialised and resent once within
                    // the same attempt. Only then is the result judged.
                    iscon = Initialize();
                    if (iscon.IsError) return HA_BASE.Error(iscon.ErrorMessage);
                    resBaseSendAndWait = cHostManager.SendMessageAndWait(message);
                }

                // Any result other than success is retried until Timeout, not only busy codes.
                if (resBaseSendAndWait.IsSuccess) // Успешная обработка
                { 
                    break;
                }

                // Clears the input state so the next attempt can be accepted. The clear is sent in
                // this same pass.
                if (resBaseSendAndWait.ReturnCode == 5) // Ошибка не рабочего состояния - сбрасываем состояние ввода
                {
                    SendClearKey();
                }

                // Keeps the host text of the last failure so it can be reported when time runs
                // out.
                strerror = resBaseSendAndWait.DataString;

                // Проверка таймаута
                if (sw.Elapsed.TotalSeconds > Timeout)
                {
                    // The returned error carries only the last message, not the last host result.
                    resBaseSendAndWait = HA_BASE.Error(strerror);
                    break;
                }

                // Задержка перед повторной отпрвкой
                System.Threading.Thread.Sleep(500);
            }

            return resBaseSendAndWait;
        }

        /// <summary>
        ///     Процедура отправки клавишы CLEAR
        /// </summary>
        void SendClearKey()
        {
            try
            {
                // Goes straight to the manager instead of through ProcessedMessage, so it is
                // neither retried nor recursive. Failures are swallowed so they do not end the
                // retry loop.
                HA_SENDKEY querySendKeys = new HA_SENDKEY("@C");
                cHostManager.SendMessageAndWait(querySendKeys);
            }
            catch
            {
            }
              
        }


        /// <summary>
        ///  Процедура освобождения памяти. Вызывается после выполнения всех необходимых операций
        /// </summary>
        public void Dispose()
        {
            if (cHostManager != null)
            {
                // Nulling the manager makes IsInitialized false, so the next request reconnects. A
                // second call does nothing.
                cHostManager.Disconnect();
                cHostManager = null;
            }
        }

    }
}
