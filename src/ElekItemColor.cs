/*
 * Color swatch widget. A double-click opens a shared ColorDialog. A drag inside the swatch changes
 * hue horizontally and brightness vertically while keeping saturation, and HLS turns the result
 * into RGB on a 0..240 scale. Every change is sent to the linked node at once, and Send resends
 * the current color.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;

namespace vstudio2
{
    class ElekItemColor : ElekItem
    {
        private Color c;
        /// <summary>
        /// Pointer position and hue, brightness and saturation captured at mouse down; each move
        /// computes the new color from these values rather than from the previous move.
        /// </summary>
        private int yo;
        private int xo;
        private float ho;
        private float lo;
        private float so;
        /// <summary>
        /// True from a mouse down inside the swatch until the mouse up; only then does movement
        /// change the color.
        /// </summary>
        private bool test;
        /// <summary>
        /// Static, so one dialog is shared by every color item.
        /// </summary>
        private static ColorDialog cd = new ColorDialog();

        private void InitColor()
        {
            xo = 0;
            yo = 0;
            ho = 0;
            lo = 0;
            so = 0;
            test = false;

            setSize(24, 24);

            MouseDown += new MouseEventHandler(OnMouseDown);
            MouseMove += new MouseEventHandler(OnMouseMove);
            MouseUp += new MouseEventHandler(OnMouseUp);
            MouseDoubleClick += new MouseEventHandler(OnMouseDoubleClick);
        }

        public ElekItemColor(Elektronika elektronika, ElekBlock block, XmlNode xn)
            : base(elektronika, xn)
        {
            InitColor();
            // -1 has every bit set, which is opaque white; it stays the color when the element has
            // no "value".
            c = Color.FromArgb(-1);
            string pos = xn.Attributes["pos"].Value;
            string[] xy;
            xy = pos.Split(',');
            Location = new Point(block.r.X + int.Parse(xy[0]), block.r.Y + int.Parse(xy[1]));
            Name = xn.Attributes["name"].Value;
            if (xn.Attributes["value"] != null)
            {
                // "value" is a hexadecimal 32-bit ARGB number. It is parsed unsigned and then cast
                // to int, so alpha values above 7F still parse; for example, "FF0000FF" is opaque
                // blue.
                int col = (int) Convert.ToUInt32(xn.Attributes["value"].Value, 16);
                c = Color.FromArgb(col);
            }
        }


        public ElekItemColor(ElekNode enode)
            : base(enode)
        {
            InitColor();
            this.enode = enode;
            // The node's first value is expected to be a Color.
            c = (Color) enode.Values[0];
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Brush brush = new SolidBrush(c);
            e.Graphics.FillRectangle(brush, getClientRect());
            brush.Dispose();

            paintBorder(e.Graphics);
        }

        public override void Send()
        {
            if (enode != null)
            {
                enode.sendValue(c);
            }
        }

        void OnMouseDoubleClick(object sender, MouseEventArgs e)
        {
            cd.AllowFullOpen = true;
            cd.Color = c;
            if (cd.ShowDialog() == DialogResult.OK)
            {
                // Sends and repaints only when the dialog returns a different color.
                if ((cd.Color != c))
                {
                    c = cd.Color;
                    if (enode != null)
                    {
                        enode.sendValue(c);
                    }
                    Invalidate();
                }
            }
        }

        public void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (!EditOnMouseDown(sender, e))
            {
                if (getClientRect().Contains(e.Location))
                {
                    Focus();
                    Capture = true;
                    yo = e.Y;
                    xo = e.X;
                    // GetHue gives degrees from 0 to 360; brightness and saturation range from 0
                    // to 1.
                    ho = c.GetHue();
                    lo = c.GetBrightness();
                    so = c.GetSaturation();
                    test = true;
                }
            }
        }

        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!EditOnMouseMove(sender, e))
            {
                if (test)
                {
                    Color nc = c;

                    // Adds one hue degree per pixel to the right and 0.005 brightness per pixel
                    // upward. For example, from ho=100 and lo=0.5, a drag 40 right and 20 up gives
                    // h=140 and l=0.6.
                    float h = ho + (e.X - xo);
                    float l = lo + ((yo - e.Y) * 0.005f);
                    c = HLS(h, l, so);
                    // Sends only when the color actually changed, so small moves that round to the
                    // same color are not sent.
                    if (c != nc)
                    {
                        if (enode != null)
                        {
                            enode.sendValue(c);
                        }
                        Invalidate();
                    }
                }
            }
        }

        public void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (!EditOnMouseUp(sender, e))
            {
                Capture = false;
                test = false;
            }
        }

        private Color HLS(float hin, float lin, float sin)
        {
            // Scales degrees to 0..240; for example, 90 degrees gives 60.
            int h = (int)((hin * 240) / 360);
            int l = (int)(lin * 240);
            int s = (int)(sin * 240);
            int r = 0;
            int g = 0;
            int b = 0;

            // The C# remainder keeps the sign of the dividend, hence adding 240; for example, -30
            // degrees gives -20 and then 220.
            h = h % 240;
            if (h < 0)
            {
                h += 240;
            }
            l = Math.Min(Math.Max(0, l), 240);
            s = Math.Min(Math.Max(0, s), 240);

            if (h < 0)
            {
                h = ((240 - h) % 240);
            }
            else
            {
                h %= 240;
            }

            // Three triangular ramps on the 0..240 hue scale. Red is full up to 40, falls to 0 at
            // 80, and rises again from 160 to full at 200. Green peaks between 40 and 120, and
            // blue between 120 and 200.
            if (h < 80)
            {
                r = Math.Min(255, (255 * (80 - h)) / 40);
            }
            else if (h > 160)
            {
                r = Math.Min(255, (255 * (h - 160)) / 40);
            }

            if (h < 160)
            {
                g = Math.Min(255, (255 * (80 - Math.Abs(h - 80))) / 40);
            }

            if (h > 80)
            {
                b = Math.Min(255, (255 * (80 - Math.Abs(h - 160))) / 40);
            }

            // s
            float cs = (float)s / 240;
            // Scales the pure color by saturation and adds gray: s=240 keeps the pure color, and
            // s=0 leaves 128 in each channel.
            r = (int)(r * cs);
            g = (int)(g * cs);
            b = (int)(b * cs);
            int gray = ((128 * (240 - s)) / 240);
            r += gray;
            g += gray;
            b += gray;

            // l
            float cl = (120 - Math.Abs(l - 120)) / 120f;
            // The factor is 1 at l=120 and falls to 0 at both 0 and 240. Above 120, white is
            // added, up to 256 at l=240; for example, l=180 halves the color and adds 128.
            r = (int)(r * cl);
            g = (int)(g * cl);
            b = (int)(b * cl);
            if (l > 120)
            {
                int white = ((256 * (l - 120)) / 120);
                r += white;
                g += white;
                b += white;
            }
            // Clamps each channel because the added gray or white can exceed 255.
            r = Math.Max(Math.Min(255, r), 0);
            g = Math.Max(Math.Min(255, g), 0);
            b = Math.Max(Math.Min(255, b), 0);
            return Color.FromArgb(r, g, b);
        }
    }
}
