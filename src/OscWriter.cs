using System;
using System.Collections;
using System.Net.Sockets;
using System.Threading;

namespace vstudio2
{
    /// <summary>
    /// OSC over TCP to one engine. A background thread connects to ip at PORT, tries again every
    /// second while nothing answers or after the connection drops, and queues the messages it
    /// reads. Connected is raised from Receive, on the thread that polls it.
    /// </summary>
    class OscWriter
    {
        public const int PORT = 7000;
        public event EventHandler Connected;
        string ip;
        Queue received;
        bool connected;
        volatile bool running;
        volatile TcpClient client;

        public OscWriter(string ip)
        {
            this.ip = ip;
            received = new Queue();
        }

        public void start()
        {
            running = true;
            Thread thread = new Thread(new ThreadStart(Run));
            thread.IsBackground = true;
            thread.Start();
        }

        void Run()
        {
            while (running)
            {
                TcpClient c = new TcpClient();
                try
                {
                    c.Connect(ip, PORT);
                    lock (received)
                    {
                        // What is left of an earlier connection answers queries of a tree that is gone.
                        received.Clear();
                        connected = true;
                    }
                    client = c;
                    OscMessage m;
                    while ((m = OscMessage.Read(c.GetStream())) != null)
                    {
                        lock (received)
                        {
                            received.Enqueue(m);
                        }
                    }
                }
                catch (Exception)
                {
                }
                client = null;
                c.Close();
                if (running)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Drops the message while there is no connection.
        /// </summary>
        public void Send(OscMessage m)
        {
            TcpClient c = client;
            if (c == null) return;
            try
            {
                m.Write(c.GetStream());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the next message, or null when none is waiting.
        /// </summary>
        public OscMessage Receive()
        {
            bool connect;
            lock (received)
            {
                connect = connected;
                connected = false;
            }
            if (connect && Connected != null)
            {
                Connected(this, new EventArgs());
            }
            lock (received)
            {
                return (received.Count > 0) ? (OscMessage)received.Dequeue() : null;
            }
        }

        public void Stop()
        {
            running = false;
            TcpClient c = client;
            if (c != null)
            {
                c.Close();
            }
        }
    }
}
