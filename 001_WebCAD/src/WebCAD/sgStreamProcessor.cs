/*
 * Shares one connection among threads by handing the current sgStreamWrapper to callbacks one at a
 * time. UpdateStream queues a newer wrapper on a stack. The next Process call pops it, makes it
 * current, disposes the one it replaced, and runs the callback under a second lock. m_pool_locker
 * guards the stack and current wrapper, m_wrap_locker serializes callbacks, and displaced wrappers
 * are closed after the pool lock is released.
 */
using System;
using System.Collections.Generic;

using System.Net.Sockets;
using System.Diagnostics;
namespace WebCAD
{
    /// <summary>
    /// Class, which helps to do IPC between WebCAD clinet and engine
    /// </summary>
    public class sgStreamProcessor : IDisposable
    {
        private Stack<sgStreamWrapper> m_pool = new Stack<sgStreamWrapper>();
        /// <summary>
        /// The wrapper in use; callbacks get this one unless a newer one waits on the stack.
        /// </summary>
        private sgStreamWrapper m_wrapper = null;

        private object m_pool_locker = new object();
        private object m_wrap_locker = new object();

        public void Dispose()
        {
            // Disposes the pending top wrapper unless it is the current one, then the current one,
            // so neither is closed twice.
            if (m_pool.Count > 0)
            {
                if (m_pool.Peek() != m_wrapper)
                {
                    dispose_wrap(m_pool.Peek());
                }
            }
            dispose_wrap(m_wrapper);
        }
        public bool IsAssigned()
        {
            return this.get_wrap() != null;
        }
        public bool IsClientStream()
        {
            sgStreamWrapper wrapper = this.get_wrap();
            return wrapper != null && wrapper.IsClientStream();
        }
        static private void dispose_wrap(sgStreamWrapper wrapper)
        {
            if (wrapper != null)
                wrapper.CloseAndDispose();
        }
        private sgStreamWrapper get_wrap()
        {
            sgStreamWrapper wrapper = null;
            lock (m_pool_locker)
            {
                // A pending wrapper takes precedence over the current one.
                if (m_pool.Count > 0)
                {
                    wrapper = m_pool.Peek();
                }
                else
                    wrapper = m_wrapper;
            }
            return wrapper;
        }
        private sgStreamWrapper pop_wrap()
        {
            sgStreamWrapper res = null;
            sgStreamWrapper previous = null;
            lock (m_pool_locker)
            {
                if (m_pool.Count > 0)
                {
                    res = m_pool.Pop();
                    // The previous current wrapper is disposed after the lock is left, unless the
                    // popped one is the same object.
                    if (res != m_wrapper)
                    {
                        previous = m_wrapper;
                    }
                    m_wrapper = res;
                }
                else
                    res = m_wrapper;
            }
            dispose_wrap(previous);
            return res;
        }
        private void push_wrap(sgStreamWrapper wrap)
        {
            sgStreamWrapper last_wrap = null;
            sgStreamWrapper deleted = null;
            lock (m_pool_locker)
            {
                if (m_pool.Count == 0)
                    m_pool.Push(wrap);
                else
                {
                    last_wrap = m_pool.Peek();
                    // The pending top is replaced when it is null and the new one is not, when it
                    // is a different client-side stream, or when null is pushed; otherwise the new
                    // wrapper is not pushed.
                    if (last_wrap == null ? wrap != null :
                        ((last_wrap != wrap && last_wrap.IsClientStream()) || wrap == null))
                    {
                        deleted = m_pool.Pop();
                        m_pool.Push(wrap);
                    }
                }
            }
            dispose_wrap(deleted);
        }
        public delegate void ProcessorProc(sgStreamWrapper wrapper);
        public void Process(ProcessorProc proc)
        {
            sgStreamWrapper wrap = pop_wrap();
            try
            {
                lock (m_wrap_locker)
                {
                    // Callbacks run one at a time, even across threads.
                    proc.Invoke(wrap);
                }
            }
            finally
            {
                lock (m_pool_locker)
                {
                    // The lock is re-entrant, so push_wrap's own lock on m_pool_locker does not
                    // block here. The wrapper is put back only if nothing newer was queued
                    // meanwhile.
                    if (m_pool.Count == 0)
                        push_wrap(wrap);
                }
            }
        }
        public void UpdateStream(sgStreamWrapper wrapper,
            ProcessorProc proc = null)
        {
            lock (m_pool_locker)
            {
                // The callback runs while the pool lock is held, so Process calls wait until it
                // returns.
                push_wrap(wrapper);
                if (proc != null)
                    proc.Invoke(wrapper);
            }
        }
    }
}
