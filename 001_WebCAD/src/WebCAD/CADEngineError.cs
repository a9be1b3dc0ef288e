/*
 * Represents CAD engine errors as an exception carrying a numeric code, and converts raw
 * 'code=message' responses into it. The engine library and the CAD service number their errors
 * differently. Their codes are offset by 1000 and 3000 and mapped through separate tables to the
 * shared ERROR_CAD_* constants. Text that does not parse falls back to ERROR_CAD_UNKNOWN_ERROR
 * with the whole text as message.
 */
using System;
using System.Collections.Generic;

namespace WebCAD
{
    public class CADEngineError : Exception
    {
        public const int ERROR_CAD_UNKNOWN_ERROR = 0;
        public const int ERROR_CAD_INVALID_HANDLE = 1;
        public const int ERROR_CAD_INVALID_INDEX = 2;
        public const int ERROR_CAD_FILE_NOT_FOUND = 3;
        public const int ERROR_CAD_FILE_READ = 4;
        public const int ERROR_CAD_INVALID_CADDRAW = 5;
        public const int ERROR_CAD_UNSUPFORMAT_FILE = 6;
        public const int ERROR_CAD_OUTOFRESOURCES = 7;
        public const int ERROR_CAD_LICENSE_RESTRICTIONS = 8;
        public const int ERROR_CAD_TRIAL_PERIOD_EXPIRED = 9;
        public const int ERROR_CAD_CLIENT_NOT_INITIALIZED = 10;

        /// <summary>
        /// Indexed by a library code minus 1000, so 1003 maps to ERROR_CAD_FILE_NOT_FOUND; its ten
        /// entries cover 1000 to 1009.
        /// </summary>
        private static int[] m_caddll_errors = { 
                                                 ERROR_CAD_UNKNOWN_ERROR,
                                                 ERROR_CAD_INVALID_HANDLE, 
                                                 ERROR_CAD_INVALID_INDEX,
                                                 ERROR_CAD_FILE_NOT_FOUND, 
                                                 ERROR_CAD_FILE_READ, 
                                                 ERROR_CAD_INVALID_CADDRAW,
                                                 ERROR_CAD_UNSUPFORMAT_FILE, 
                                                 ERROR_CAD_OUTOFRESOURCES,
                                                 ERROR_CAD_LICENSE_RESTRICTIONS, 
                                                 ERROR_CAD_TRIAL_PERIOD_EXPIRED
                                               };
        
        /// <summary>
        /// Indexed by a service code minus 3000: 3000 is unknown, 3001 trial expired, 3002 client
        /// not initialized.
        /// </summary>
        private static int[] m_cadservice_errors = { 
                                                     ERROR_CAD_UNKNOWN_ERROR,
                                                     ERROR_CAD_TRIAL_PERIOD_EXPIRED,
                                                     ERROR_CAD_CLIENT_NOT_INITIALIZED
                                                   };
        /// <summary>
        /// Indexed by the ERROR_CAD_* value itself, not by position in the two tables above.
        /// </summary>
        private static string[] m_error_messages = { 
                                                     "",
                                                     "Invalid handle", 
                                                     "Invalid index", 
                                                     "File not found", 
                                                     "", "",
                                                     "Unsupportd file format", 
                                                     "Out of resources", 
                                                     "License restricted",
                                                     "Trial period has expired",
                                                     "Client is not initialized"
                                                   };

        private const int BASE_CADDLL_ERROR = 1000;
        private const int BASE_CADSERVICE_ERROR = 3000;
        private int m_errCode = 0;
        private static string GetErrorTextForCode(int code)
        {
            // Codes outside the table get 'Unknown error'.
            if (code >= 0 && code < m_error_messages.Length)
                return m_error_messages[code];
            return "Unknown error";
        }
        public int ErrorCode
        {
            get { return m_errCode; }
        }
        public CADEngineError(int code)
            : base(GetErrorTextForCode(code))
        {
            m_errCode = code;
        }
        public CADEngineError(int code, string errMessage)
            : base(errMessage)
        {
            m_errCode = code;
        }
        /// <summary>
        /// Accepts only text with exactly one '=' and an integer before it. '1003=File not found'
        /// gives (1003, 'File not found'); a message containing '=' or a non-numeric code gives
        /// null.
        /// </summary>
        private static KeyValuePair<int, string>? ParseCADResponseFormat(string response)
        {
            KeyValuePair<int, string>? result = null;
            string[] strCodeAndMessage = response.Split(new char[] { '=' });
            if (strCodeAndMessage.Length == 2)
            {
                int intCode = 0;
                if (int.TryParse(strCodeAndMessage[0], out intCode))
                {
                    result = new KeyValuePair<int, string>(intCode, strCodeAndMessage[1]);
                }
            }
            return result;
        }
        public static int GetErrorCodeForCADDLL(int caddll_code)
        {
            // Codes outside 1000 to 1009 throw IndexOutOfRangeException.
            return m_caddll_errors[caddll_code - BASE_CADDLL_ERROR];
        }
        public static int GetErrorCodeForCADService(int cadservice_code)
        {
            // Codes outside 3000 to 3002 throw IndexOutOfRangeException.
            return m_cadservice_errors[cadservice_code - BASE_CADSERVICE_ERROR];
        }
        public static CADEngineError ParseCADDLLError(string text)
        {
            CADEngineError result = null;
            KeyValuePair<int, string>? parsedFormat = ParseCADResponseFormat(text);
            if (!parsedFormat.HasValue)
            {
                result = new CADEngineError(ERROR_CAD_UNKNOWN_ERROR, text);
            }
            else
            {
                // The code is mapped, but the message is the engine's own text, not the table
                // text.
                result = new CADEngineError(GetErrorCodeForCADDLL(parsedFormat.Value.Key), parsedFormat.Value.Value);
            }
            return result;
        }
        public static CADEngineError ParseCADServceResponse(string text, bool isClientRespose = false)
        {
            CADEngineError result = null;
            // 'OK' means success, and null is returned.
            if (text != "OK")
            {
                KeyValuePair<int,string>? parsedFormat = ParseCADResponseFormat(text);
                if(!parsedFormat.HasValue)
                {
                    // For client responses, text not in code=message form is not an error and
                    // yields null.
                    if (!isClientRespose)
                    {
                        result = new CADEngineError(ERROR_CAD_UNKNOWN_ERROR, text);
                    }
                }
                else
                {
                    result = new CADEngineError(GetErrorCodeForCADService(parsedFormat.Value.Key), parsedFormat.Value.Value);
                }
            }
            return result;
        }
    }
}
