/*
 * Wraps a TCP connection in a UTF-8 reader and writer and carries out the line-based command
 * exchange with the CAD engine. Commands go out as one line, optionally framed by [MESSAGEBEGIN]
 * and [MESSAGEEND]. Replies are read up to the end marker or, when unframed, for as long as the
 * reader reports more data. The wrapper owns the stream and the socket or TcpClient and releases
 * all of them in Dispose, with CloseAndDispose flushing first.
 */
using System;
using System.Text;
using System.Threading;

using System.Net.Sockets;
using System.IO;
namespace WebCAD
{
    public class sgStreamWrapper : IDisposable
    {
        public static Encoding GetEncoding()
        {
            return _defEncoding;
        }
        /// <summary>
        /// UTF-8 without a byte-order mark, so no extra bytes precede the first command.
        /// </summary>
        static Encoding _defEncoding = new UTF8Encoding(false);
        public sgStreamWrapper(Socket sock,
            int read_timeout = -1, int write_timeout = -1)
        {
            m_IsClient = false;
            // The NetworkStream does not own the socket; the socket is kept in m_disp_base and
            // disposed from there. Server-side wrappers are marked as not client streams.
            init(sock, new NetworkStream(sock, false),
                 read_timeout, write_timeout);
        }
        public sgStreamWrapper(TcpClient client,
            int read_timeout = -1, int write_timeout = -1)
        {
            // Client-side wrappers are the ones sgStreamProcessor replaces on its stack.
            m_IsClient = true;
            init(client, client.GetStream(),
                 read_timeout, write_timeout);
        }
        private void init(IDisposable sock, Stream stream,
            int read_timeout, int write_timeout)
        {
            m_disp_base = sock;

            m_stream = stream;
            // -1 means no timeout on a NetworkStream.
            m_stream.ReadTimeout = read_timeout;
            m_stream.WriteTimeout = write_timeout;

            m_reader = new StreamReader(stream, _defEncoding);
            m_writer = new StreamWriter(stream, _defEncoding);
        }
        public bool IsClientStream()
        {
            return m_IsClient;
        }
        public bool Close()
        {
            bool bRes = true;
            try
            {
                // Flushing can fail on a broken connection. The result reports that, and the
                // reader, writer and stream are closed regardless.
                m_writer.Flush();
                m_stream.Flush();
            }
            catch
            {
                bRes = false;
            }
            finally
            {
                m_reader.Close();
                m_writer.Close();
                m_stream.Close();
            }
            return bRes;
        }
        public void Dispose()
        {
            m_reader.Dispose();
            m_writer.Dispose();
            m_stream.Dispose();
            m_disp_base.Dispose();
        }
        public bool CloseAndDispose()
        {
            bool bRes = true;
            try
            {
                // Dispose runs even when Close throws; false means Close threw.
                Close();
            }
            catch
            {
                bRes = false;
            }
            finally
            {
                Dispose();
            }
            return bRes;
        }
        public string GetCADCommadAsString()
        {
            string sLine;
            StringBuilder res = new StringBuilder();
            bool isReadMode = false;
            bool readMore = true;
            bool firstLine = true;
            // Blank lines are skipped and each line is trimmed. If the first non-blank line starts
            // with [MESSAGEBEGIN], lines are collected until one ends with [MESSAGEEND]; otherwise
            // reading continues only while Peek reports more data. End of stream stops either way.
            // '[MESSAGEBEGIN]OK[MESSAGEEND]' has both markers stripped in one pass and returns
            // 'OK'.
            do
            {
                sLine = this.m_reader.ReadLine();
                if (sLine == null)
                    break;
                sLine = sLine.Trim();
                if (!String.IsNullOrEmpty(sLine))
                {
                    if (firstLine && sLine.StartsWith("[MESSAGEBEGIN]"))
                    {
                        sLine = sLine.Substring("[MESSAGEBEGIN]".Length);
                        isReadMode = true;
                    }
                    if (isReadMode)
                    {
                        if (sLine.EndsWith("[MESSAGEEND]"))
                        {
                            sLine = sLine.Substring(0, sLine.Length - "[MESSAGEEND]".Length);
                            readMore = false;
                        }
                    }
                    else
                        readMore = (this.m_reader.Peek() != -1);
                    if (!String.IsNullOrEmpty(sLine))
                        res.AppendLine(sLine);
                    firstLine = false;
                }
            } while (readMore);
            return res.ToString().Trim();
        }
        public void Flush()
        {
            m_writer.Flush();
        }
        public int Peek()
        {
            return m_reader.Peek();
        }
        public string ReadLine()
        {
            return m_reader.ReadLine();
        }
        public bool SyncStream()
        {
            // Sends ISALIVE framed and without waiting, then blocks reading the reply; only a
            // reply of exactly 'OK' counts as alive.
            WriteCADCommand("ISALIVE", true, true);
            return (GetCADCommadAsString() == "OK");
        }
        public void WriteLine(string value)
        {
            m_writer.WriteLine(value);
        }
        public bool WriteCADCommand(string command,
                                    bool sync_mode = true,
                                    bool no_wait = false,
                                    int times = 10
                                    )
        {
            // sync_mode frames the command with the same markers GetCADCommadAsString recognizes.
            if (sync_mode)
                m_writer.WriteLine("[MESSAGEBEGIN]" + command + "[MESSAGEEND]");
            else
                m_writer.WriteLine(command);
            m_writer.Flush();
            if (no_wait) return true;
            // Polls for reply data up to times intervals of WebCADConsts.cnstDefaultWebOpTimeout.
            // True means data appeared before the count ran out; with times 10 and a reply after
            // three sleeps, times ends at 7.
            while (m_reader.Peek() == -1 && times > 0)
            {
                System.Threading.Thread.Sleep(WebCADConsts.cnstDefaultWebOpTimeout);
                times--;
            }
            return times > 0;
        }
        private bool m_IsClient;
        /// <summary>
        /// Socket or TcpClient that owns the connection; disposed last in Dispose.
        /// </summary>
        private IDisposable m_disp_base = null;
        private System.IO.Stream m_stream = null;
        private System.IO.StreamReader m_reader = null;
        private System.IO.StreamWriter m_writer = null;
    }

}
