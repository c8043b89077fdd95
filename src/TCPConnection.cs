/*
 * Runs a TCP command listener on the loopback address. StartServer spawns a thread that binds port
 * 4686, accepts one connection at a time, reads a single message of at most 299 bytes, decodes it
 * as UTF-8 and passes it to the registered callback. The callback must be registered before
 * StartServer, because it is invoked with no null check. StopServer clears the running flag and
 * closes the listening socket, which unblocks Accept, then aborts and joins the thread. If an
 * error occurs while the listener is still running, it closes its socket and restarts on a fresh
 * thread.
 */
using System;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.Diagnostics;

namespace WatchServices
{
    class TCPConnection
    {
        Socket m_hSock;
        /// <summary>
        /// This flag is set only once the socket is listening. The loop and the error path read it
        /// to decide whether to keep serving or to restart.
        /// </summary>
        public bool m_isStart;
        public delegate void Dele_Callback(string msg);
        Dele_Callback D_Callback;
        Thread m_th;

        public TCPConnection() { }

        ~TCPConnection() { }

        public void RegisterCallback(Dele_Callback callback)
        {
            D_Callback = callback;
        }
        public void StopServer()
        {
            m_isStart = false;
            // The field is cleared before the socket is closed. The failing Accept in RunServer
            // then sees null and does not close the socket a second time, and m_isStart being
            // false stops it from restarting.
            Socket hSock = m_hSock;
            m_hSock = null;
            if (hSock != null)
            {
                hSock.Close();
                hSock.Dispose();
            }

            // Join waits for the aborted thread to finish, so the listener is gone once this
            // method returns.
            if (m_th != null && m_th.IsAlive)
            {
                m_th.Abort();
                m_th.Join();
                m_th = null;
            }
        }

        public void StartServer()
        {
            m_th = new Thread(RunServer);
            m_th.Start();
        }

        public void RunServer()
        {
            IPEndPoint hIpData = null;
            // One byte is kept free for the terminator written after each read, so a message is
            // capped at 299 bytes.
            byte[] byMsg = new byte[300];
            int nRecvSize = 0;

            try
            {
                hIpData = new IPEndPoint(IPAddress.Loopback, 4686);
                m_hSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // ReuseAddress lets a restarted listener bind the same port right after the
                // previous socket was closed.
                m_hSock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                m_hSock.Bind(hIpData);
                m_hSock.Listen(1);
            }
            catch(Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                if(m_hSock != null)
                    m_hSock.Close();
                m_hSock = null;
                return;
            }
            m_isStart = true;

            while (m_isStart)
            {
                Socket hSub = null;
                try
                {
                    hSub = m_hSock.Accept();
                    // Only the first Receive on each connection is read, and anything sent after
                    // it is dropped when finally closes the socket. A zero-byte read, where the
                    // client closed without sending, is ignored.
                    if ((nRecvSize = hSub.Receive(byMsg, byMsg.Length - 1, SocketFlags.None)) > 0)
                    {
                        byMsg[nRecvSize] = 0;
                        string strCmd = Encoding.UTF8.GetString(byMsg, 0, nRecvSize);
                        // This check catches a StopServer call made while Accept or Receive was
                        // blocked.
                        if (!m_isStart) break;
                        // The callback runs on the listener thread, so the next connection waits
                        // until it returns. An exception thrown by the callback takes the restart
                        // path below.
                        D_Callback(strCmd);
                    }
                }
                catch (Exception)
                {
                    // When StopServer closed the socket, m_isStart is false and the loop simply
                    // ends. Any other failure closes the listener and starts a new thread to
                    // rebind the port.
                    if(m_hSock != null)
                        m_hSock.Close();
                    m_hSock = null;
                    if (m_isStart)
                    {
                        m_th = new Thread(RunServer);
                        m_th.Start();
                    }
                    break;
                }
                finally
                {
                    if (hSub != null)
                        hSub.Close();
                    Thread.Sleep(10);
                }
            }           
        }
    }
}
