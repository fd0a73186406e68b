/*
 * Builds the control panel from XML and from an engine's discovered parameter tree. Add takes an
 * Elektronika or a VideoSwitch, and AddBlocks makes one control for each recognised element inside
 * each <block> child, choosing the class by element name. An Elektronika with no block instead
 * gets an origin stored in nodeBuilt, and each of its Updated events rebuilds its controls from
 * its tree through Build and NewItems. After that, every control tied to it is told to update.
 * elektronika_Updated, Build and OnMouseDoubleClick cast every child to ElekItem, so the panel
 * must hold nothing else.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace vstudio2
{
    /// <summary>
    /// A <block pos="x,y"> of init.xml: its controls' pos are added to r.X and r.Y.
    /// </summary>
    class ElekBlock
    {
        /// <summary>
        /// Only X and Y are set; width and height stay 0.
        /// </summary>
        public Rectangle r;

        public ElekBlock(XmlNode xn)
        {
            // pos must hold two integers separated by a comma, such as "10,20", which gives (10,
            // 20). A missing attribute or a non-number throws, and fields after the second are
            // ignored.
            string[] xy = xn.Attributes["pos"].Value.Split(',');
            r = new Rectangle(int.Parse(xy[0]), int.Parse(xy[1]), 0, 0);
        }
    }

    /// <summary>
    /// The control panel. It holds only ElekItem controls, made from the blocks of each
    /// <elektronika> and <videoswitch>, or from the discovered tree of an <elektronika> that has
    /// no block. A double-click on the background switches edit mode.
    /// </summary>
    class ElekInterface : UserControl
    {
        /// <summary>
        /// Maps each Elektronika that has no block to the Point where its tree-built controls
        /// start. Engines laid out from blocks never appear here.
        /// </summary>
        private Hashtable nodeBuilt;
        /// <summary>
        /// The edit state that the last background double-click pushed to every control present at
        /// that moment.
        /// </summary>
        private bool edit;

        public ElekInterface()
        {
            nodeBuilt = new Hashtable();
            edit = false;
            MouseDoubleClick += new MouseEventHandler(OnMouseDoubleClick);
        }

        public void Add(Elektronika e)
        {
            // AddBlocks returns false only when the node has no <block> child at all. The origin
            // is then x 0, just below the lowest control present now: controls ending at 120 and
            // 300 give (0, 300). Controls added later do not move this origin.
            if (!AddBlocks(e.xn, e, null))
            {
                // Laid out in rows below what is already there, at each Updated.
                int bottom = 0;
                foreach (Control c in Controls)
                {
                    bottom = Math.Max(bottom, c.Bottom);
                }
                nodeBuilt[e] = new Point(0, bottom);
            }
            // Subscribed in both cases, so controls built from blocks and tied to e also receive
            // Updated.
            e.Updated += new EventHandler(elektronika_Updated);
        }

        public void Add(VideoSwitch v)
        {
            // Button, float, color, pad and text items get a null Elektronika here; only integer
            // items get the switch. The result is ignored, so a switch with no block adds nothing.
            AddBlocks(v.xn, null, v);
        }

        private bool AddBlocks(XmlNode xn, Elektronika e, VideoSwitch v)
        {
            bool found = false;
            // Only direct children named block count, and inside a block any element not listed
            // below is skipped.
            for (XmlNode b = xn.FirstChild; b != null; b = b.NextSibling)
            {
                if (b.Name != "block") continue;
                found = true;
                ElekBlock block = new ElekBlock(b);
                for (XmlNode i = b.FirstChild; i != null; i = i.NextSibling)
                {
                    switch (i.Name)
                    {
                        case "button": Controls.Add(new ElekItemButton(e, block, i)); break;
                        case "float": Controls.Add(new ElekItemFloat(e, block, i)); break;
                        case "color": Controls.Add(new ElekItemColor(e, block, i)); break;
                        case "pad": Controls.Add(new ElekItemPad(e, block, i)); break;
                        case "text": Controls.Add(new ElekItemText(e, block, i)); break;
                        case "integer":
                            // Only the integer control has a VideoSwitch form; when v is null the
                            // Elektronika constructor is used.
                            Controls.Add((v != null) ? new ElekItemInteger(v, block, i) : new ElekItemInteger(e, block, i));
                            break;
                    }
                }
            }
            return found;
        }

        private void elektronika_Updated(object sender, EventArgs ev)
        {
            Elektronika e = (Elektronika)sender;
            // Only tree-built engines are rebuilt. This runs before the loop, so the loop also
            // reaches the freshly built controls.
            if (nodeBuilt.Contains(e))
            {
                Build(e, (Point)nodeBuilt[e]);
            }
            foreach (ElekItem item in Controls)
            {
                if (item.elektronika == e)
                {
                    item.Updated();
                }
            }
        }

        /// <summary>
        /// One control per node of the tree, in tree order, in place of those of the last Updated.
        /// </summary>
        private void Build(Elektronika e, Point origin)
        {
            // Walks backwards because disposing a child removes it from Controls and shifts the
            // later indexes down.
            for (int i = Controls.Count - 1; i >= 0; i--)
            {
                if (((ElekItem)Controls[i]).elektronika == e)
                {
                    Controls[i].Dispose();
                }
            }
            ArrayList items = new ArrayList();
            NewItems(e.main, items);
            int x = origin.X;
            int y = origin.Y;
            int h = 0;
            foreach (ElekItem item in items)
            {
                // Wraps only when the row already holds an item, so an item wider than the panel
                // still gets a row of its own. Example: origin (0, 300), panel 200 wide, items 80
                // wide: the first goes at (0, 300), the second at (84, 300), and the third would
                // end at 248 > 200, so it goes to (0, 300 + h + 4).
                if (x > origin.X && x + item.Width > Width)
                {
                    x = origin.X;
                    y += h + 4;
                    h = 0;
                }
                item.Location = new Point(x, y);
                x += item.Width + 4;
                h = Math.Max(h, item.Height);
                Controls.Add(item);
            }
        }

        /// <summary>
        /// Depth first: each node's control comes before its children's, and the node passed in
        /// gets none. Types are OSC type signatures. A ,f node whose ui is press or 2states becomes
        /// a button. Any other type adds no control, but its children are still walked.
        /// </summary>
        private void NewItems(ElekNode node, ArrayList items)
        {
            foreach (ElekNode n in node.Nodes)
            {
                switch (n.Type)
                {
                    case ",f":
                        if (n.Ui == "press" || n.Ui == "2states") items.Add(new ElekItemButton(n));
                        else items.Add(new ElekItemFloat(n));
                        break;
                    case ",ff": items.Add(new ElekItemPad(n)); break;
                    case ",i": items.Add(new ElekItemInteger(n)); break;
                    case ",s": items.Add(new ElekItemText(n)); break;
                    case ",r": items.Add(new ElekItemColor(n)); break;
                }
                NewItems(n, items);
            }
        }

        private void OnMouseDoubleClick(object sender, MouseEventArgs e)
        {
            // One flag for all controls: every double-click flips it and copies it to each current
            // child.
            edit = !edit;
            foreach (ElekItem item in Controls)
            {
                item.edit = edit;
            }
        }
    }
}
