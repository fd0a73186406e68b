// Stand-in for the video engine, an outside program that cannot run here. It serves the parameter
// tree of tree.xml (beside the exe) over OSC on TCP, as the panel's OscWriter speaks it: a query
// of a path (type-signature, "\" for a listing, current-value, minimum-value, maximum-value,
// ui-signature, documentation) gets "\reply" with the path asked first, and a message to a node's
// own path sets its values and prints one line. Start: mono engine.exe [address [port]].
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;

namespace vstudio2
{
    public class Engine
    {
        XmlDocument tree;
        TcpListener listener;
        ArrayList clients;

        public Engine(string file)
        {
            tree = new XmlDocument();
            tree.Load(file);
            clients = new ArrayList();
        }

        public static void Main(string[] args)
        {
            Engine e = new Engine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tree.xml"));
            e.Start(IPAddress.Parse((args.Length > 0) ? args[0] : "127.0.0.1"), (args.Length > 1) ? int.Parse(args[1]) : OscWriter.PORT);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(IPAddress address, int port)
        {
            listener = new TcpListener(address, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Console.WriteLine("engine stand-in on " + address + ":" + port);
            Thread t = new Thread(new ThreadStart(Accept));
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Stops listening and drops every connection.
        /// </summary>
        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                foreach (TcpClient c in clients)
                {
                    c.Close();
                }
            }
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient c = listener.AcceptTcpClient();
                    lock (clients)
                    {
                        clients.Add(c);
                    }
                    Thread t = new Thread(new ParameterizedThreadStart(Serve));
                    t.IsBackground = true;
                    t.Start(c);
                }
            }
            catch (Exception)
            {
            }
        }

        void Serve(object o)
        {
            TcpClient c = (TcpClient)o;
            string peer = "";
            try
            {
                peer = c.Client.RemoteEndPoint.ToString();
                Console.WriteLine("connected " + peer);
                Stream s = c.GetStream();
                OscMessage m;
                while ((m = OscMessage.Read(s)) != null)
                {
                    OscMessage r = Answer(m);
                    if (r != null) r.Write(s);
                }
            }
            catch (Exception)
            {
            }
            Console.WriteLine("closed " + peer);
            lock (clients)
            {
                clients.Remove(c);
            }
            c.Close();
        }

        OscMessage Answer(OscMessage m)
        {
            lock (tree)
            {
                XmlElement node = Find(m.pattern);
                if (node != null)
                {
                    string[] v = new string[m.values.Count];
                    for (int i = 0; i < v.Length; i++)
                    {
                        v[i] = (m.values[i] is Color) ? ((Color)m.values[i]).ToArgb().ToString("X8") : Convert.ToString(m.values[i], CultureInfo.InvariantCulture);
                    }
                    node.SetAttribute("value", string.Join(",", v));
                    Console.WriteLine(m.pattern + " " + string.Join(" ", v));
                    return null;
                }
                int end = m.pattern.LastIndexOf('\\');
                node = Find(m.pattern.Substring(0, end));
                if (node == null) return null;
                OscMessage r = new OscMessage("\\reply");
                r.values.Add(m.pattern);
                string type = node.GetAttribute("type");
                switch (m.pattern.Substring(end + 1))
                {
                    case "":
                        foreach (XmlElement child in node.SelectNodes("node"))
                        {
                            r.values.Add(child.GetAttribute("name"));
                        }
                        break;
                    case "type-signature": r.values.Add(type); break;
                    case "ui-signature": r.values.Add(node.GetAttribute("ui")); break;
                    case "documentation": r.values.Add(node.GetAttribute("doc")); break;
                    case "current-value": AddValues(r, type, node.GetAttribute("value")); break;
                    case "minimum-value": AddValues(r, type, node.GetAttribute("min")); break;
                    case "maximum-value": AddValues(r, type, node.GetAttribute("max")); break;
                    default: return null;
                }
                return r;
            }
        }

        /// <summary>
        /// The node at a path such as "\mixer\fade"; "" is the root.
        /// </summary>
        XmlElement Find(string path)
        {
            string[] names = path.Split('\\');
            XmlElement node = tree.DocumentElement;
            for (int i = 1; i < names.Length && node != null; i++)
            {
                node = (XmlElement)node.SelectSingleNode("node[@name='" + names[i] + "']");
            }
            return (names[0] == "") ? node : null;
        }

        /// <summary>
        /// One value per character of the type signature after the comma, from comma-separated
        /// text; the last field keeps any commas of its own.
        /// </summary>
        static void AddValues(OscMessage r, string type, string text)
        {
            string[] fields = text.Split(new char[] { ',' }, type.Length - 1);
            for (int i = 0; i < fields.Length; i++)
            {
                switch (type[i + 1])
                {
                    case 'f': r.values.Add(float.Parse(fields[i], CultureInfo.InvariantCulture)); break;
                    case 'i': r.values.Add(int.Parse(fields[i])); break;
                    case 'r': r.values.Add(Color.FromArgb((int)Convert.ToUInt32(fields[i], 16))); break;
                    default: r.values.Add(fields[i]); break;
                }
            }
        }
    }
}
