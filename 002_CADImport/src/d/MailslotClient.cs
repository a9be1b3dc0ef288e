/*
 * Wraps the Win32 mailslot calls. The constructor creates a local mailslot under \\.\mailslot\ and
 * keeps its handle, and Read checks that handle for a pending message and reads one message. Write
 * opens a mailslot of the same name as a client, either locally, on every computer in the domain
 * through \\*\, or on one named computer, sends the buffer and closes it again. Close releases the
 * created handle, and -1 marks that there is no handle. Exceptions from the native calls are
 * swallowed, so failures show up only as a -1 handle, a null or empty read, or a false return.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace d
{
    /// <summary>
    /// Summary description for Mailslot.
    /// </summary>
    class MailslotClient
    {
        #region Процедуры Win32 API 
        /// <summary>
        /// A failed call returns INVALID_HANDLE_VALUE, which this int return type sees as -1, the
        /// same value the class uses for "no mailslot".
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern int CreateMailslot(string lpName, int nMaxMessageSize,
                                int lReadTimeout, int lpSecurityAttributes);
        [DllImport("kernel32.dll")]
        static extern bool SetMailslotInfo(int hMailslot, int lReadTimeout);

        /// <summary>
        /// lpNextSize receives the byte size of the next message, and lpMessageCount receives the
        /// number of waiting messages.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern bool GetMailslotInfo(int hMailslot,
                                ref int lpMaxMessageSize,
                                ref int lpNextSize,
                                ref int lpMessageCount,
                                ref int lpReadTimeout);

        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(int hObject);

        [DllImport("kernel32.dll")]
        static extern bool ReadFile(int hFile,
                                System.Text.StringBuilder lpBuffer,
                                int nNumberOfBytesToRead,
                                out int lpNumberOfBytesRead,
                                int lpOverlapped);

        [DllImport("kernel32.dll")]
        static extern bool WriteFile(int hFile,
                            System.Text.StringBuilder lpBuffer,
                            int nNumberOfBytesToWrite,
                            out int lpNumberOfBytesWritten,
                            int lpOverlapped);

        /// <summary>
        /// Used by Write with OPEN_EXISTING, so it opens a mailslot that already exists and never
        /// creates one.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern int CreateFile(string lpFileName,
                            uint dwDesiredAccess,
                            int dwShareMode,
                            int lpSecurityAttributes,
                            int dwCreationDisposition,
                            int dwFlagsAndAttributes,
                            int hTemplateFile);

        [DllImport("kernel32.dll")]
        static extern int GetLastError();
        #endregion

        #region Константы
        // NOTE: value is "\\.\mailslot\"
        private static readonly string iH_MS_NAME;
        // NOTE: value is "\\*\mailslot\"
        private static readonly string iH_MS_ALL;
        // NOTE: value is 0x40000000
        private const uint iN_GENERIC_WRITE = 0x40000000;
        // NOTE: value is 0x80000000
        private const uint iN_GENERIC_READ = 0x80000000;
        private const int iN_FILE_SHARE_READ = 0x1;
        private const int iN_FILE_SHARE_WRITE = 0x2;
        private const int iN_OPEN_EXISTING = 0x3;
        private const int iN_FILE_ATTRIBUTE_NORMAL = 0x80;
        #endregion

        #region Поля
        // дескриптор почтового ящика
        private int iN_SOCKET;
        // Имя почтового ящика
        private string iN_MS_NAME;
        #endregion

        #region Конструкторы
        // Статический конструктор Mailslot
        static MailslotClient()
        {
            // \\.\ names the local machine, and \\*\ broadcasts to every computer in the primary
            // domain.
            iH_MS_NAME = @"\\.\mailslot\";
            iH_MS_ALL = @"\\*\mailslot\";
        } // Mailslot()
        #endregion // Конструкторы

        #region Свойства и методы
        public int Handle { get { return iN_SOCKET; } }
        public string Name { get { return iN_MS_NAME; } }

        // Конструктор класса
        public MailslotClient(string aName)
        {
            // Set before the call, so if CreateMailslot throws, the handle stays -1 and Close does
            // nothing.
            iN_SOCKET = -1;
            // запомним имя почтового ящика
            iN_MS_NAME = aName;
            // создаем почтовый ящик с именем @"\\.\mailslot\aName"
            try
            {
                iN_SOCKET = CreateMailslot(iH_MS_NAME + 
                        iN_MS_NAME,      // имя создаваемого ящика
                        0,              // общий размер сообщений
                                         // (0 - без ограничения)
                        -1,              // таймаут на чтение 
                                         // (-1 = MAILSLOT_WAIT_FOREVER)
                        0);             // атрибуты защиты 
                                        // (0 - без ограничений)
            }
            catch (Exception ) { } // catch
        } // Mailslot()

        // Метод проверки почтового ящика на наличие сообщений
        // Возвращает данные из почтового ящика или null
        public System.Text.StringBuilder Read()
        {
            int mlInfo = 0;
            // Stays 0 if GetMailslotInfo fails or throws, so Read then returns null, the same as
            // for an empty mailslot.
            int messageCount = 0; // здесь будет кол-во сообщений
            int maxMessageSize = 0;
            int readTimeout = 0;
            try
            {
                // проверим состояние почтового ящика
                GetMailslotInfo(iN_SOCKET,
                                     ref maxMessageSize,
                                     ref mlInfo,
                                     ref messageCount,
                                     ref readTimeout);
            }
            catch (Exception ) { };
            // почтовый ящик пуст
            if (messageCount == 0) { return null; }
            // почтовый ящик содержит сообщение(-я)
            System.Text.StringBuilder mBuffer = new System.Text.StringBuilder(mlInfo);
            // The buffer capacity is the byte size of the next message reported in mlInfo. Only
            // that one message is read, so a caller must call Read again to get any further
            // messages.
            int dwBytesRead = 0;
            // прочитаем сообщение
            try
            {
                ReadFile(iN_SOCKET,
                                    mBuffer,
                                    (int)mlInfo,
                                    out dwBytesRead,
                                    0);
            }
            catch (Exception ) { } // catch
            return mBuffer;
        }

        // Метод отправки данных
        // var all - для отправки всем; name - отправка по имени
        public bool Write(System.Text.StringBuilder aData, bool all, string aName)
        {
            // aName takes priority over all. With a mailslot name of "slot", aName "PC1" gives
            // \\PC1\mailslot\slot, all gives \\*\mailslot\slot, and otherwise the result is
            // \\.\mailslot\slot.
            string mlNAME;
            // посылка многим ? переменном toall = true,
            // переменном name != null и пусто
            if (aName != null) { mlNAME = @"\\" + aName + @"\mailslot\" + iN_MS_NAME; }
            else if (all) { mlNAME = iH_MS_ALL + iN_MS_NAME; }
            else mlNAME = iH_MS_NAME + iN_MS_NAME;
            int mhFile = CreateFile(mlNAME,
                     iN_GENERIC_READ | iN_GENERIC_WRITE,
                     iN_FILE_SHARE_READ | iN_FILE_SHARE_WRITE,
                     0,
                     iN_OPEN_EXISTING,
                     0,
                     0);
            // The error code is fetched but not kept, and the caller only sees false.
            if (mhFile == -1) { ; GetLastError(); return false; };
            int dwBytesWrite = 0;
            // Counts two bytes per character, so a 5-character buffer is written as 10 bytes.
            int buflen = aData.ToString().ToCharArray().Length * 2;
            bool z = WriteFile(mhFile,
                        aData,
                        buflen,
                        out dwBytesWrite,0);
            // The client handle is closed after every write, so each Write call opens the mailslot
            // anew.
            CloseHandle(mhFile);
            // проверим ошибки
            if (!z)
              {GetLastError();return false;};
            return true;
        }

        /// <summary>
        /// Закрывает почтовый ящик
        /// </summary>
        public void Close()
        {
            // Makes repeated Close calls harmless once the handle has been released or was never
            // created.
            if (iN_SOCKET == -1) { return; }
            try
            {
                bool i = CloseHandle(iN_SOCKET);
                // Reset so that a later Close returns at once instead of closing the handle a
                // second time.
                iN_SOCKET = -1;
            }
            catch (Exception ) { } // catch
        } // Close()

        #endregion
    }
}
