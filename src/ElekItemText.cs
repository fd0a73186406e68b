/*
 * Text widget that shows a string on a dark panel. A click outside edit mode lays a multiline
 * TextBox over the whole control. When that box loses focus, its text is stored and sent to the
 * linked node, and the box is removed. Node strings use bare carriage returns as line breaks; they
 * are turned into CR LF for display and back for sending.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;

namespace vstudio2
{
    class ElekItemText : ElekItem
    {
        private String text;
        private TextBox tbox;

        private void InitText()
        {
            MouseDown += new MouseEventHandler(OnMouseDown);
            MouseMove += new MouseEventHandler(OnMouseMove);
            MouseUp += new MouseEventHandler(OnMouseUp);

            tbox = null;
            text = "";
        }

        public ElekItemText(Elektronika elektronika, ElekBlock block, XmlNode xn)
            : base(elektronika, xn)
        {
            InitText();
            string pos = xn.Attributes["pos"].Value;
            string[] xy;
            xy = pos.Split(',');
            Location = new Point(block.r.X + int.Parse(xy[0]), block.r.Y + int.Parse(xy[1]));
            // XML-built text items take their size from the third and fourth "pos" fields; they
            // get no name, and their text starts empty.
            Size = new Size(int.Parse(xy[2]), int.Parse(xy[3]));
        }

        public ElekItemText(ElekNode enode)
            : base(enode)
        {
            InitText();
            this.enode = enode;
            // For example, "a\rb" becomes "a\r\nb" so that the display and the TextBox break the
            // line.
            text = ((String)enode.Values[0]).Replace("\r", "\r\n");
            Size = new Size(160, 40);
        }

        /// <summary>
        /// Draws its own two-line wheat border and fill instead of paintBorder, with the text inset
        /// 3 pixels.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Font font = new System.Drawing.Font(FontFamily.GenericSansSerif, 8);
            Brush clBrush = new SolidBrush(Color.Wheat);
            Brush bgBrush = new SolidBrush(Color.DarkGoldenrod);
            Pen pen = new Pen(clBrush);
            e.Graphics.DrawRectangle(pen, new Rectangle(0,0,Size.Width-1, Size.Height-1));
            e.Graphics.DrawRectangle(pen, new Rectangle(1,1,Size.Width-3, Size.Height-3));
            e.Graphics.FillRectangle(bgBrush, new Rectangle(2,2,Size.Width-4, Size.Height-4));
            e.Graphics.DrawString(text, font, clBrush,
                new RectangleF(3, 3, Size.Width-6, Size.Height-6));
            pen.Dispose();
            bgBrush.Dispose();
            clBrush.Dispose();
            font.Dispose();
        }

        void tbox_LostFocus(object sender, EventArgs e)
        {
            if (tbox != null)
            {
                text = tbox.Text;
                if (enode != null)
                {
                    enode.sendValue(text.Replace("\r\n", "\r"));
                }
                Controls.Remove(tbox);
                // tbox is set to null before the box is disposed, so any further LostFocus call
                // finds it null and returns at once.
                TextBox removed = tbox;
                tbox = null;
                removed.Dispose();
            }
        }

        public override void Send()
        {
            if (enode != null)
            {
                enode.sendValue(text.Replace("\r\n", "\r"));
            }

        }
        public void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (!EditOnMouseDown(sender, e))
            {
                Focus();
                // Only one editor exists at a time; clicking while it is open does nothing more.
                if (tbox == null)
                {
                    tbox = new TextBox();
                    tbox.Location = new Point(0, 0);
                    // The editor covers the whole control, frame included.
                    tbox.Size = Size;
                    tbox.Text = text;
                    tbox.Multiline = true;
                    tbox.LostFocus += new EventHandler(tbox_LostFocus);
                    Controls.Add(tbox);
                    tbox.Focus();
                }
            }
        }

        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            EditOnMouseMove(sender, e);
        }

        public void OnMouseUp(object sender, MouseEventArgs e)
        {
            EditOnMouseUp(sender, e);
        }
    }
}
