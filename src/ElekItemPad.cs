/*
 * Two-axis pad holding vx and vy, each from 0 to 1, shown as a marker one quarter the size of the
 * content area. A drag inside the content area moves both values by 0.01 per pixel and sends them
 * together to the linked node; Send resends the pair.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;

namespace vstudio2
{
    class ElekItemPad : ElekItem
    {
        private XmlNode xn;
        private float vx;
        private float vy;
        private bool test;
        private int xo;
        private int yo;
        private float vox;
        private float voy;

        public ElekItemPad(ElekNode enode)
            : base(enode)
        {
            this.enode = enode;
            InitPad();
            // The node's first two values are expected to be ElekFloats for x and y.
            vx = ((ElekFloat)enode.Values[0]).value;
            vy = ((ElekFloat)enode.Values[1]).value;
        }

        public ElekItemPad(Elektronika elektronika, ElekBlock block, XmlNode xn)
            : base(elektronika, xn)
        {
            this.xn = xn;
            InitPad();
            string pos = xn.Attributes["pos"].Value;
            string[] xy;
            xy = pos.Split(',');
            Location = new Point(block.r.X + int.Parse(xy[0]), block.r.Y + int.Parse(xy[1]));
            // The third and fourth "pos" fields set the full control size, frame and title
            // included, because setSize is not used here.
            Size = new Size(int.Parse(xy[2]), int.Parse(xy[3]));
            Name = xn.Attributes["name"].Value;
        }

        private void InitPad()
        {
            vx = 0;
            vy = 0;

            test = false;
            xo = 0;
            yo = 0;
            vox = 0;
            voy = 0;

            MouseDown += new MouseEventHandler(OnMouseDown);
            MouseMove += new MouseEventHandler(OnMouseMove);
            MouseUp += new MouseEventHandler(OnMouseUp);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle clientRect = getClientRect();

            // The marker is half the content width and height, so it can only travel across the
            // other half. For example, with 100x80 content the marker is 50x40; vx=1 offsets it 50
            // pixels right, and vy=1 puts it at the top.
            clientRect.Width /= 2;
            clientRect.Height /= 2;
            // The marker moves right as vx grows and up as vy grows, from the bottom-left of the
            // content area.
            clientRect.X += (int) (vx * clientRect.Width);
            clientRect.Y += (int)((1 - vy) * clientRect.Height);
            e.Graphics.FillRectangle(Brushes.Aquamarine, clientRect);

            paintBorder(e.Graphics);
        }

        public void OnMouseDown(Object sender, MouseEventArgs e)
        {
            if (!EditOnMouseDown(sender, e))
            {
                if (getClientRect().Contains(e.Location))
                {
                    Focus();
                    Capture = true;
                    xo = e.X;
                    yo = e.Y;
                    vox = vx;
                    voy = vy;
                    test = true;
                }
            }
        }

        public void OnMouseMove(Object sender, MouseEventArgs e)
        {
            if (!EditOnMouseMove(sender, e))
            {
                if (test)
                {
                    // Dragging right raises vx and dragging up raises vy, 0.01 per pixel, clamped
                    // to 0..1.
                    vx = Math.Min(Math.Max(vox + ((e.X - xo) * 0.01f), 0f), 1f);
                    vy = Math.Min(Math.Max(voy + ((yo - e.Y) * 0.01f), 0f), 1f);
                    // The reference point is reset after each move, so values clamped at an edge
                    // keep no overshoot and respond as soon as the drag reverses.
                    vox = vx;
                    voy = vy;
                    xo = e.X;
                    yo = e.Y;
                    if (enode != null)
                    {
                        enode.sendValue(vx, vy);
                    }
                    Invalidate();
                }
            }
        }

        public override void Send()
        {
            if (enode != null)
            {
                enode.sendValue(vx, vy);
            }
        }

        public void OnMouseUp(Object sender, MouseEventArgs e)
        {
            if (!EditOnMouseUp(sender, e))
            {
                Capture = false;
                test = false;
            }
        }
    }
}
