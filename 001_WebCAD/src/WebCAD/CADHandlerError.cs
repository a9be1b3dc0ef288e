/*
 * Flattens an exception and its InnerException chain, outer exception first, into string lists and
 * one key/value dictionary, so the error can be carried as plain data. The base class only creates
 * the empty collections, and the derived constructors fill them either by walking the chain or
 * from a single message.
 */
using System;
using System.Collections.Generic;

namespace WebCAD
{
    public class CADHandlerBaseError
    {
        /// <summary>
        /// One dictionary serves the whole chain, so a key that repeats in an inner exception's
        /// Data collides with the outer one.
        /// </summary>
        public Dictionary<string, string> Data;
        public List<string> Message;
        public List<string> Source;
        public List<string> StackTrace;
        public List<string> TargetSite;

        public CADHandlerBaseError()
        {
            Data = new Dictionary<string, string>();
            Message = new List<string>();
            Source = new List<string>();
            StackTrace = new List<string>();
            TargetSite = new List<string>();
        }
    }

    public class CADHandlerError : CADHandlerBaseError
    {
        /// <summary>
        ///   Construct WebCAD Error object from standard exception.
        /// </summary>
        /// <param name="start_ex">
        ///   This is root cause exception
        /// </param>
        public CADHandlerError(System.Exception start_ex)
        {
            Exception ex = start_ex;
            while (ex != null)
            {
                _addError(ex);
                ex = ex.InnerException;
            }
        }

        private void _addError(System.Exception ex)
        {
            try
            {
                if (ex == null) return;

                if (ex.Data != null)
                {
                    foreach (System.Collections.DictionaryEntry entry in ex.Data)
                    {
                        this.Data.Add(entry.Key.ToString(), entry.Value.ToString());
                    }
                }

                // Splitting on each newline character separately turns a Windows "a\r\nb" into
                // "a", "", "b", and the Trim check then keeps only "a" and "b".
                if (ex.StackTrace != null)
                    foreach (string line in ex.StackTrace.Split(System.Environment.NewLine.ToCharArray()))
                    {
                        if (line.Trim() != string.Empty)
                            this.StackTrace.Add(line);
                    }
                if (ex.Message != null)
                    this.Message.Add(ex.Message);
                if (ex.Source != null)
                    this.Source.Add(ex.Source);
                if (ex.TargetSite != null)
                    this.TargetSite.Add(ex.TargetSite.Name);
            }
            catch (Exception innerEx)
            {
               // Reached on a duplicate Data key or a null Data value; the remaining fields of
               // that exception are skipped, and only this message is recorded.
               if (innerEx.Message != null)
                    this.Message.Add(innerEx.Message);
            }
        }

        /// <summary>
        ///   Constructor with message
        /// </summary>
        /// <param name="msg">
        ///   error message to add messages array
        /// </param>
        public CADHandlerError(String msg)
        {
            // A null message leaves every list empty.
            if (msg != null)
                this.Message.Add(msg);
        }

    }
}
