/*
 * Knob widget for a single float from 0 to 1, drawn by picking one frame from the "_float"
 * filmstrip bitmap in the resources. Dragging vertically inside the content area changes the value
 * by 0.01 per pixel upward and sends each change to the linked node; Send resends the current
 * value.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using System.Xml;

namespace vstudio2
{
    class ElekItemFloat : ElekItem
    {
        private XmlNode xn;
        /// <summary>
        /// Frames sit side by side, each as wide as the content area.
        /// </summary>
        private Bitmap image;
        private float v;
        private bool test;
        private int yo;
        private float vo;

        public ElekItemFloat(ElekNode enode)
            : base(enode)
        {
            this.enode = enode;
            // InitFloat resets v to 0, so the node's value must be read after it.
            InitFloat();
            v = ((ElekFloat)enode.Values[0]).value;
        }

        public ElekItemFloat(Elektronika elektronika, ElekBlock block, XmlNode xn)
            : base(elektronika, xn)
        {
            this.xn = xn;
            InitFloat();
            string pos = xn.Attributes["pos"].Value;
            string[] xy;
            xy = pos.Split(',');
            Location = new Point(block.r.X + int.Parse(xy[0]), block.r.Y + int.Parse(xy[1]));
            Name = xn.Attributes["name"].Value;
            if (xn.Attributes["value"] != null)
            {
                // Parsed with the en-US culture, so the decimal separator is always a period
                // whatever the system locale.
                v = (float)(double.Parse(xn.Attributes["value"].Value, 
                    new System.Globalization.CultureInfo("en-US")));
            }
        }

        private void InitFloat()
        {
            ResourceManager res_man = new System.Resources.ResourceManager("vstudio2.Resource1", this.GetType().Assembly);
            image = (Bitmap)(res_man.GetObject("_float"));

            v = 0;
            setSize(24, 24);

            test = false;
            yo = 0;
            vo = 0;

            MouseDown += new MouseEventHandler(OnMouseDown);
            MouseMove += new MouseEventHandler(OnMouseMove);
            MouseUp += new MouseEventHandler(OnMouseUp);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle clientRect = getClientRect();

            // The frame count is the image width divided by the content width. For example, a
            // 240-pixel image with 24-pixel content gives 10 frames; v=0.55 picks frame 5, and v=1
            // gives 10, clamped to 9.
            int nbframes = image.Width / clientRect.Width;
            int frame = (int)(v * nbframes);
            if (frame >= nbframes) frame = nbframes - 1;
            int xr = frame * clientRect.Width;
            e.Graphics.DrawImage(image, 
                clientRect, 
                new Rectangle(xr, 0, clientRect.Width, clientRect.Height), 
                GraphicsUnit.Pixel);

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
                    yo = e.Y;
                    vo = v;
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
                    // Works incrementally: the reference point is reset after each move, so a
                    // value clamped at an edge responds at once when the drag reverses. For
                    // example, moving 5 pixels up from 0.5 gives 0.55.
                    v = Math.Min(Math.Max(vo + ((yo - e.Y) * 0.01f), 0f), 1f);
                    vo = v;
                    yo = e.Y;
                    if (enode != null)
                    {
                        enode.sendValue(v);
                    }
                    Invalidate();
                }
            }
        }

        public override void Send()
        {
            if (enode != null)
            {
                enode.sendValue(v);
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
