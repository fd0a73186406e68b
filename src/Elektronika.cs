/*
 * Mirrors a remote tree of parameters, reached over OSC, as ElekNode objects rooted at main.
 * Refresh empties the tree and asks for the root's type signature. A Windows Forms timer then
 * drains incoming messages every 10 ms and hands each "\reply" to main.Reply, which walks the path
 * down to the addressed node. A node that reports a "," signature is asked for its child listing,
 * and each listed child is queried in turn, so the tree grows one reply at a time. Updated fires
 * once no reply has come for a second after a refresh.
 */
using System;
using System.IO;
using System.Drawing;
using System.Xml;
using System.Collections;
using System.Windows.Forms;

namespace vstudio2
{
    /// <summary>
    /// Holds one float argument of a node with its limits; all three stay 0 until current-value,
    /// minimum-value or maximum-value replies fill them.
    /// </summary>
    class ElekFloat
    {
        public float min;
        public float max;
        public float value;
    }

    /// <summary>
    /// Same as ElekFloat, for an int argument.
    /// </summary>
    class ElekInt
    {
        public int min;
        public int max;
        public int value;
    }

    /// <summary>
    /// One parameter or container in the mirrored tree; its path is built from the names of its
    /// ancestors.
    /// </summary>
    class ElekNode
    {
        public ElekNode Parent;
        public ArrayList Nodes;
        public event EventHandler Cleared;
        public string Name;
        public string Help;
        /// <summary>
        /// The type signature exactly as replied, leading comma included; "," alone marks a node
        /// that has children rather than values.
        /// </summary>
        public string Type;
        public string Ui;
        /// <summary>
        /// One slot per typed argument of Type, in order: ElekFloat, ElekInt, string, Color or
        /// Bitmap. Slot n matches reply argument n + 1, because argument 0 of every reply is the
        /// path.
        /// </summary>
        public ArrayList Values;
        public Elektronika elektronika;

        public ElekNode(Elektronika elektronika, string name, ElekNode parent)
        {
            this.elektronika = elektronika;
            Parent = parent;
            Nodes = new ArrayList();
            Name = name;
            Type = "";
            Ui = "";
            Help = "";
            Values = new ArrayList();
        }

        ~ElekNode()
        {
            Values.Clear();
            Nodes.Clear();
        }

        /// <summary>
        /// The answer comes back later through CheckReply and lands in the current-value branch of
        /// Reply.
        /// </summary>
        public void requestValue()
        {
            elektronika.osc.Send(new OscMessage(GetAbsolutePath() + "\\current-value"));
        }

        /// <summary>
        /// Each sendValue overload acts only when Type is exactly the matching signature, so
        /// sending one float to a ",ff" node does nothing. After sending, the local slot is updated
        /// without waiting for a reply. The casts rely on Values having been built by the
        /// type-signature reply.
        /// </summary>
        public void sendValue(float fx, float fy)
        {
            if (Type == ",ff")
            {
                OscMessage m = new OscMessage(GetAbsolutePath());
                m.values.Add(fx);
                m.values.Add(fy);
                elektronika.osc.Send(m);
                ((ElekFloat)Values[0]).value = fx;
                ((ElekFloat)Values[1]).value = fy;
            }
        }

        public void sendValue(float f)
        {
            if (Type == ",f")
            {
                OscMessage m = new OscMessage(GetAbsolutePath());
                m.values.Add(f);
                elektronika.osc.Send(m);
                ((ElekFloat)Values[0]).value = f;
            }
        }

        public void sendValue(int i)
        {
            if (Type == ",i")
            {
                OscMessage m = new OscMessage(GetAbsolutePath());
                m.values.Add(i);
                elektronika.osc.Send(m);
                ((ElekInt)Values[0]).value = i;
            }
        }

        public void sendValue(String s)
        {
            if (Type == ",s")
            {
                OscMessage m = new OscMessage(GetAbsolutePath());
                m.values.Add(s);
                elektronika.osc.Send(m);
                // Strings and colors replace the slot itself, while numbers update the value field
                // of the existing holder.
                Values[0] = s;
            }
        }

        public void sendValue(Color c)
        {
            if (Type == ",r")
            {
                OscMessage m = new OscMessage(GetAbsolutePath());
                m.values.Add(c);
                elektronika.osc.Send(m);
                Values[0] = c;
            }
        }

        /// <summary>
        /// Handles one reply whose remaining path is path. A path beginning with a child name is
        /// cut down one segment per level until it reaches the addressed node, where the last
        /// segment picks the branch. Returns true only when a child listing added at least one
        /// node; every other branch returns false, and the result passes back up through the
        /// recursion.
        /// </summary>
        public bool Reply(OscWriter osc, OscMessage msg, String path)
        {
            bool rv = false;

            // A path of a single backslash is a child listing whose arguments after the path are
            // child names. Each new child is asked for its type signature at once, which drives
            // the rest of its discovery; non-string arguments are skipped.
            if (path == "\\")
            {
                string absPath = GetAbsolutePath();
                for (int i = 1; i < msg.values.Count; ++i)
                {
                    string name = msg.values[i] as string;
                    if (name == null) continue;
                    ElekNode node = new ElekNode(elektronika, name, this);
                    Nodes.Add(node);
                    osc.Send(new OscMessage(absPath + "\\" + name + "\\type-signature"));
                    rv = true;
                }
            }
            else if (path == "\\type-signature")
            {
                // A reply without a string second argument is dropped and leaves Type unchanged.
                if (msg.values.Count > 1 && msg.values[1].GetType() == typeof(string))
                {
                    Type = (string)msg.values[1];
                    // A container asks for its child listing; the root's absolute path is empty,
                    // so the root sends "\" and a child "a" sends "\a\".
                    if (Type == ",")
                    {
                        osc.Send(new OscMessage(GetAbsolutePath() + "\\"));
                    }
                    else
                    {
                        bool num = false;
                        byte[] byteTypes = System.Text.Encoding.ASCII.GetBytes(this.Type);
                        // Values is rebuilt from the signature characters; the leading comma and
                        // any character without a case add no slot. For ",fi" this gives an
                        // ElekFloat then an ElekInt and sets num, so limits are requested too;
                        // ",s" gives one string slot and no limit requests.
                        Values.Clear();
                        for (int t = 0; t < byteTypes.Length; ++t)
                        {
                            switch ((char)byteTypes[t])
                            {
                                case 'g': continue;
                                case 'h': continue;
                                case 'f':
                                    num = true;
                                    Values.Add(new ElekFloat());
                                    break;
                                case 'i':
                                    Values.Add(new ElekInt());
                                    num = true;
                                    break;
                                case 's': Values.Add(""); break;
                                case 'r': Values.Add(new Color()); break;
                                case 'j': Values.Add(new Bitmap(4, 3)); break;
                            }
                        }

                        if (num)
                        {
                            osc.Send(new OscMessage(GetAbsolutePath() + "\\minimum-value"));
                            osc.Send(new OscMessage(GetAbsolutePath() + "\\maximum-value"));
                        }

                        // Current value and UI signature are requested only for non-container
                        // nodes, while documentation is requested for both kinds.
                        osc.Send(new OscMessage(GetAbsolutePath() + "\\current-value"));
                        osc.Send(new OscMessage(GetAbsolutePath() + "\\ui-signature"));
                    }

                    osc.Send(new OscMessage(GetAbsolutePath() + "\\documentation"));
                }
            }//"type-signature"
            else if (path == "\\ui-signature")
            {
                if (msg.values.Count > 1 && msg.values[1].GetType() == typeof(string))
                {
                    Ui = (string)msg.values[1];
                }
            }
            else if (path == "\\documentation")
            {
                if (msg.values.Count > 1 && msg.values[1].GetType() == typeof(string))
                {
                    Help = (string)msg.values[1];
                }
            }
            else if (path == "\\current-value")
            {
                if (msg.values.Count > 1)
                {
                    // The loop stops at the shorter of the reply arguments and the slots. A value
                    // updates its slot only when its runtime type matches the slot's kind: with
                    // slots [ElekFloat, ElekInt] and reply arguments [path, 0.5f, 3] the float
                    // becomes 0.5 and the int 3, while an int arriving for a float slot is
                    // skipped.
                    for (int n = 0; n < msg.values.Count - 1 && n < Values.Count; ++n)
                    {
                        object value = msg.values[n + 1];
                        if (value == null) continue;
                        if (value.GetType() == typeof(string))
                        {
                            if (Values[n] is string) Values[n] = value;
                        }
                        else if (value.GetType() == typeof(Color))
                        {
                            if (Values[n] is Color) Values[n] = value;
                        }
                        else if (value.GetType() == typeof(float))
                        {
                            ElekFloat ef = Values[n] as ElekFloat;
                            if (ef != null) ef.value = (float)value;
                        }
                        else if (value.GetType() == typeof(int))
                        {
                            ElekInt ei = Values[n] as ElekInt;
                            if (ei != null) ei.value = (int)value;
                        }
                        else if (value.GetType() == typeof(Bitmap))
                        {
                            if (Values[n] is Bitmap) Values[n] = value;
                        }
                    }
                }
            }
            else if (path == "\\minimum-value")
            {
                if (msg.values.Count > 1)
                {
                    // Only float and int limits are kept; string, color and bitmap slots take
                    // none, and a limit of the other numeric type is skipped.
                    for (int n = 0; n < msg.values.Count - 1 && n < Values.Count; ++n)
                    {
                        object limit = msg.values[n + 1];
                        if (limit == null) continue;
                        if (limit.GetType() == typeof(float))
                        {
                            ElekFloat ef = Values[n] as ElekFloat;
                            if (ef != null) ef.min = (float)limit;
                        }
                        else if (limit.GetType() == typeof(int))
                        {
                            ElekInt ei = Values[n] as ElekInt;
                            if (ei != null) ei.min = (int)limit;
                        }
                    }
                }
            }
            else if (path == "\\maximum-value")
            {
                if (msg.values.Count > 1)
                {
                    for (int n = 0; n < msg.values.Count - 1 && n < Values.Count; ++n)
                    {
                        object limit = msg.values[n + 1];
                        if (limit == null) continue;
                        if (limit.GetType() == typeof(float))
                        {
                            ElekFloat ef = Values[n] as ElekFloat;
                            if (ef != null) ef.max = (float)limit;
                        }
                        else if (limit.GetType() == typeof(int))
                        {
                            ElekInt ei = Values[n] as ElekInt;
                            if (ei != null) ei.max = (int)limit;
                        }
                    }
                }
            }
            else
            {

                // For "\a\b\type-signature", end is 2, so the child named "a" receives
                // "\b\type-signature" and passes "\type-signature" on to "b". A path with no
                // second backslash, such as "\a", reaches the child as an empty path, which
                // matches no branch. If no child has the name, the reply is dropped and false is
                // returned.
                if (path.Length > 1 && path[0] == '\\')
                {
                    int end = path.IndexOf('\\', 1, path.Length - 1);
                    string nodeName = (end > 0) ? path.Substring(1, end - 1) : path.Substring(1);
                    foreach (ElekNode n in Nodes)
                    {
                        if (n.Name == nodeName)
                        {
                            if (end > 0) rv = n.Reply(osc, msg, path.Substring(end));
                            else rv = n.Reply(osc, msg, "");
                            break;
                        }
                    }
                }
            }
            return rv;
        }

        /// <summary>
        /// Prefixes the connection's Name, giving for example "elektronika\a\b", the form getNode
        /// accepts.
        /// </summary>
        public string GetFullName()
        {
            return elektronika.Name + GetAbsolutePath();
        }

        /// <summary>
        /// Joins ancestor names with backslashes. The root's name is empty, so the root gives "",
        /// its child "a" gives "\a" and a grandchild "b" gives "\a\b".
        /// </summary>
        public string GetAbsolutePath()
        {
            ElekNode n = Parent;
            string path = Name;
            while (n != null)
            {
                path = n.Name + '\\' + path;
                n = n.Parent;
            }
            return path;
        }

        /// <summary>
        /// Cleared is raised on this node before its children, so handlers run top-down over the
        /// subtree. Parent is cut first, so a cleared node's absolute path is only its own name.
        /// </summary>
        public void Clear()
        {
            Parent = null;
            if (Cleared != null)
                Cleared(this, new EventArgs());
            foreach (ElekNode n in Nodes)
            {
                n.Clear();
            }
            Nodes.Clear();
        }

        /// <summary>
        /// Writes one line per node, each node before its children, as "full name : type"; the
        /// root's line carries the connection name alone.
        /// </summary>
        public void Snapshot(StreamWriter sw)
        {
            sw.WriteLine(GetFullName() + " : " + Type);
            foreach (ElekNode n in Nodes)
            {
                n.Snapshot(sw);
            }
        }


    }

    /// <summary>
    /// Owns the OSC link, the node tree and the polling timer for one connection described by an
    /// XML element.
    /// </summary>
    class Elektronika
    {
        public XmlNode xn = null;
        public OscWriter osc = null;
        public ElekNode main = null;
        public string Name;
        public event EventHandler Updated;
        /// <summary>
        /// Low 32 bits of the tick count at the last refresh or routed reply; updateOK stays false
        /// while a refresh waits for replies to stop.
        /// </summary>
        int updateTime;
        bool updateOK;
        Timer timerCheck;

        public Elektronika(XmlNode xn)
        {
            updateTime = 0;
            updateOK = true;
            Name = "elektronika";
            this.xn = xn;
            // The optional "name" attribute replaces "elektronika" and becomes the first segment
            // of full names.
            if (xn.Attributes["name"] != null)
            {
                Name = xn.Attributes["name"].Value;
            }
            main = new ElekNode(this, "", null);

            readXml();

            // A Windows Forms timer raises Tick on the thread running the message loop, so reply
            // handling and Updated run there.
            timerCheck = new Timer();
            timerCheck.Tick += new EventHandler(CheckReply);
            timerCheck.Interval = 10;
            timerCheck.Start();
        }

        ~Elektronika()
        {
            timerCheck.Stop();
            if (osc != null)
            {
                osc.Stop();
                osc = null;
            }
        }

        /// <summary>
        /// Same teardown as the finalizer, plus clearing the tree so Cleared reaches every node.
        /// </summary>
        public void Dispose()
        {
            timerCheck.Stop();
            if (osc != null)
            {
                osc.Stop();
                osc = null;
            }
            main.Clear();
        }

        void readXml()
        {
            // Without an "ip" attribute no OscWriter is made, osc stays null and CheckReply
            // returns at once.
            if (xn.Attributes["ip"] != null)
            {
                osc = new OscWriter(xn.Attributes["ip"].Value);
                // Refresh runs each time Connected is raised, rebuilding the tree.
                osc.Connected += new EventHandler(osc_Connected);
                osc.start();
            }
        }

        void osc_Connected(object sender, EventArgs e)
        {
            Refresh();
        }

        public void Refresh()
        {
            // Emptying the tree first keeps old nodes out of the new listing; the root's
            // type-signature reply restarts discovery from the top.
            main.Clear();
            OscMessage m = new OscMessage("\\type-signature");
            osc.Send(m);
            updateTime = (int)DateTime.Now.Ticks;
            updateOK = false;
        }

        void CheckReply(object sender, EventArgs e)
        {
            if (osc == null) return;
            OscMessage m = null;
            // Drains every queued message on each tick. Only messages with pattern "\reply" and a
            // string first argument are routed; others are discarded, and each routed reply pushes
            // the timeout back.
            while ((m = osc.Receive()) != null)
            {
                if (m.pattern == "\\reply" && m.values.Count >= 1 && m.values[0].GetType() == typeof(string))
                {
                    string path = (string)m.values[0];
                    main.Reply(osc, m, path);
                    updateTime = (int)DateTime.Now.Ticks;
                }
            }
            // Updated fires once, on the first tick after a full second without a reply: with
            // replies at 0.0, 0.3 and 0.5 s after Refresh, it fires on the first tick past 1.5 s.
            // Ticks are cut to 32 bits, yet the difference stays correct while the gap is under
            // 2^31 ticks, about 214 seconds.
            if (!updateOK)
            {
                // Timeout を 1秒とする。
                if ((int)DateTime.Now.Ticks - updateTime > TimeSpan.TicksPerSecond)
                {
                    if (Updated != null)
                    {
                        Updated(this, new EventArgs());
                    }
                    updateOK = true;
                }
            }
        }

        /// <summary>
        /// Resolves "connection\child\grandchild" as made by GetFullName. The first segment must
        /// equal Name, or null is returned; each later segment is matched against the current
        /// node's children, taking the first with that name, and any unmatched segment gives null.
        /// </summary>
        public ElekNode getNode(string nodeFullName)
        {
            int prev = 0;
            int end = nodeFullName.IndexOf('\\', prev);
            // A name with no backslash names no node.
            if (end < 0) return null;
            if (nodeFullName.Substring(prev, end - prev) == Name)
            {
                ElekNode pnd = main;
                prev = end + 1;
                while (true)
                {
                    ElekNode cnd = null;
                    end = nodeFullName.IndexOf('\\', prev);
                    if (end < 0) end = nodeFullName.Length;
                    string nodeName = nodeFullName.Substring(prev, end - prev);
                    foreach (ElekNode n in pnd.Nodes)
                    {
                        if (n.Name == nodeName)
                        {
                            cnd = n;
                            break;
                        }
                    }
                    if (cnd == null) break;
                    prev = end + 1;
                    // "elektronika\a\b" returns b after its segment, and a trailing backslash as
                    // in "elektronika\a\" returns a. The root itself is never returned, since
                    // "elektronika\" looks for a child with an empty name.
                    if (prev >= nodeFullName.Length)
                        return cnd;
                    pnd = cnd;
                }
            }
            return null;
        }

        public void Snapshot(StreamWriter sw)
        {
            main.Snapshot(sw);
        }
    }
}
