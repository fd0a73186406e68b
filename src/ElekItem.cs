/*
 * Base control for panel widgets that show and drive the value of an ElekNode. An item is built in
 * one of three ways: straight from a node, from an XML element whose "link" attribute names the
 * node (found later through Link), or from a VideoSwitch with no node at all. Subclasses use
 * setSize, getClientRect and paintBorder to share a 3-pixel frame with an 8-pixel title strip.
 * Their mouse handlers call the EditOn* methods first; while edit is true, those methods move the
 * control and return true, so the subclass ignores the event. Send pushes the current value to the
 * node, and DoChange makes sibling items whose id appears in "change" resend their values.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;

namespace vstudio2
{
    class ElekItem : UserControl
    {
        public VideoSwitch videoswitch;
        public Elektronika elektronika;
        public ElekNode enode;
        /// <summary>
        /// Full name that Link uses to look the node up in elektronika; it stays null for items
        /// built from a VideoSwitch.
        /// </summary>
        private String nodeFullName;
        public bool edit;
        /// <summary>
        /// Mouse position inside the control when an edit drag starts; EditOnMouseMove shifts
        /// Location by the distance from this point.
        /// </summary>
        private int xe;
        private int ye;
        /// <summary>
        /// Optional "id" attribute; DoChange(String) matches siblings against it, and items without
        /// the attribute keep null, so no listed id matches them.
        /// </summary>
        private String id;
        /// <summary>
        /// Ids from the comma-separated "change" attribute; for example "a,b" gives two entries.
        /// </summary>
        private String[] changes;

        private void Init()
        {
            //double buffer
            DoubleBuffered = true;
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;

            // While edit is false, the EditOn* methods leave every mouse event to the subclass.
            edit = false;
        }

        public ElekItem(ElekNode enode)
        {
            Init(); 
            elektronika = enode.elektronika;
            this.enode = enode;
            nodeFullName =  enode.GetFullName();
            // The node is already set here, so Link only hooks Cleared and sets the tooltip.
            Link();
        }

        public ElekItem(Elektronika elektronika, XmlNode xn)
        {
            Init();
            this.elektronika = elektronika;
            enode = null;
            // The "link" attribute is required, but the named node may not exist yet; enode then
            // stays null until Link succeeds, either now or later from Updated or a mouse move.
            nodeFullName = xn.Attributes["link"].Value;
            if (xn.Attributes["id"] != null)
            {
                id = xn.Attributes["id"].Value;
            }
            if (xn.Attributes["change"] != null)
            {
                changes = xn.Attributes["change"].Value.Split(',');
            }
            Link();
        }

        public ElekItem(VideoSwitch vs, XmlNode xn)
        {
            Init();
            elektronika = null;
            enode = null;
            nodeFullName = null;
            videoswitch = vs;
        }

        /// <summary>
        /// Casts Parent to ElekInterface and each of its child controls to ElekItem, then calls
        /// Send on every sibling whose id equals the given one, including this item if its own id
        /// matches.
        /// </summary>
        private void DoChange(String id)
        {
            ElekInterface ei = (ElekInterface) Parent;

            for (int i=0; i< ei.Controls.Count; i++)
            {
                ElekItem eitem = (ElekItem)ei.Controls[i];

                if (eitem.id == id)
                {
                    eitem.Send();
                }
            }
        }

        /// <summary>
        /// Sends nothing here; each subclass sends its own value.
        /// </summary>
        public virtual void Send()
        {
        }

        public void DoChange()
        {
            if (changes != null)
            {
                // force all controls to send their values
                for (int i = 0; i < changes.Length; i++)
                {
                    DoChange(changes[i]);
                }
            }
        }

        /// <summary>
        /// Dropping the reference lets Updated or EditOnMouseMove link again to a node with the
        /// same full name.
        /// </summary>
        private void enode_Cleared(object sender, EventArgs e)
        {
            enode = null;
        }

        /// <summary>
        /// Looks the node up by name only when none is held. Once a node is held, either found now
        /// or passed in, it subscribes to Cleared and sets the tooltip to the full name, with the
        /// help text on a second line when it is not empty.
        /// </summary>
        public void Link()
        {
            if ((enode == null) && (elektronika != null))
            {
                enode = elektronika.getNode(nodeFullName);
            }

            if (enode != null)
            {
                enode.Cleared += new EventHandler(enode_Cleared);
                if (enode.Help != "")
                {
                    Form1.form.tooltip.SetToolTip(this, enode.GetFullName() + "\r\n" + enode.Help);
                }
                else
                {
                    Form1.form.tooltip.SetToolTip(this, enode.GetFullName());
                }
            }
        }

        /// <summary>
        /// Relinks only when the node is missing, so a call with a linked node does nothing.
        /// </summary>
        public void Updated()
        {
            if (enode == null)
            {
                Link();
            }
        }

        public void setSize(int clientWidth, int clientHeight)
        {
            // Adds 3 pixels of frame on each side and 11 at the bottom for the title; for example,
            // 24x24 content gives a 30x38 control.
            Size = new Size(clientWidth + 6, clientHeight + 14);
        }

        public Rectangle getClientRect()
        {
            // Inverse of setSize: a 30x38 control gives the content rectangle 3,3,24,24.
            return new Rectangle(3, 3, Width - 6, Height - 14);
        }

        public void paintBorder(Graphics g)
        {
            // draw border
            g.DrawRectangle(Pens.DarkGoldenrod, 0, 0, Size.Width - 1, Size.Height - 1);
            g.DrawRectangle(Pens.DarkGoldenrod, 1, 1, Size.Width - 3, Size.Height - 3);
            // draw title
            Rectangle r = new Rectangle(2, Size.Height - 10, Size.Width - 4, 8);
            g.FillRectangle(Brushes.DarkGoldenrod, r);
            // The font is created on each paint and disposed at the end.
            Font font = new Font(FontFamily.GenericSansSerif, 6);
            // A control built straight from a node has an empty Name and shows the node's name.
            if (Name != "")
            {
                g.DrawString(Name, font, Brushes.Black, new RectangleF(r.X, r.Y, r.Width, r.Height));
            }
            else if (enode != null)
            {
                g.DrawString(enode.Name, font, Brushes.Black, new RectangleF(r.X, r.Y, r.Width, r.Height));
            }
            font.Dispose();
        }

        /// <summary>
        /// Captures the mouse and records the grab point for the drag; returning true tells the
        /// caller the event is used up.
        /// </summary>
        public bool EditOnMouseDown(object sender, MouseEventArgs e)
        {
            if (edit)
            {
                Focus();
                Capture = true;
                xe = e.X;
                ye = e.Y;
            }

            return edit;
        }

        public bool EditOnMouseMove(object sender, MouseEventArgs e)
        {
            if (edit)
            {
                if (e.Button == MouseButtons.Left)
                {
                    int x, y;
                    // The new location is the old one plus the pointer's offset from the grab
                    // point. The control moves under the pointer, so e.X stays near xe. Left and
                    // top are clamped at 0; right and bottom are not clamped.
                    x = Location.X + (e.X - xe);
                    y = Location.Y + (e.Y - ye);
                    if (x < 0)
                    {
                        x = 0;
                    }
                    if (y < 0)
                    {
                        y = 0;
                    }

                    Location = new Point(x, y);
                }
            }
            // This runs whether or not edit mode is on, so any mouse movement over the control
            // retries the node lookup.
            if (enode == null)
            {
                Link();
            }
            return edit;
        }

        public bool EditOnMouseUp(object sender, MouseEventArgs e)
        {
            if (edit)
            {
                // Releases the capture taken in EditOnMouseDown.
                Capture = false;
            }
            return edit;
        }
    }
}
