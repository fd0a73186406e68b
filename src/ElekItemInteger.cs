/*
 * Selector for one of nmax choices, shown as a grid of cells cut from the "integer" bitmap. That
 * bitmap has three columns and 16 color rows; cell i uses row i mod 16, column 0 when unselected
 * and column 2 when selected. Clicking a cell selects it and sends n+start to the linked node,
 * fills a text template and writes it to the VideoSwitch serial port, or both. The two XML
 * constructors read nb, disposition and start, while the node constructor picks the grid from the
 * node's maximum; each one sets nx and ny before calling InitInteger.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using System.Xml;

namespace vstudio2
{
    class ElekItemInteger : ElekItem
    {
        Bitmap image;
        /// <summary>
        /// Number of color rows in the bitmap.
        /// </summary>
        int nmaxb;
        /// <summary>
        /// Number of cells.
        /// </summary>
        int nmax;
        /// <summary>
        /// Selected cell, counted from 0.
        /// </summary>
        int n;
        /// <summary>
        /// Grid columns and rows.
        /// </summary>
        int nx;
        int ny;
        /// <summary>
        /// Offset added to n whenever the value is sent.
        /// </summary>
        int start;
        /// <summary>
        /// Template in which "xx" is replaced by the value as two digits; when it is null, nothing
        /// is written to the serial port.
        /// </summary>
        String vs_out;

        private void InitInteger()
        {
            ResourceManager res_man = new System.Resources.ResourceManager("vstudio2.Resource1", this.GetType().Assembly);
            image = (Bitmap)(res_man.GetObject("integer"));

            nmaxb = 16;
            // Cell size comes from the bitmap; for example, a 60x160 image gives 20x10 cells.
            int h = image.Height / nmaxb;
            int w = image.Width / 3;
            // Cells are separated by 1-pixel gaps, hence (w+1)*nx-1. This needs nx and ny set,
            // which is why every constructor calls InitInteger last.
            setSize((w + 1) * nx - 1, (h + 1) * ny - 1);

            MouseDown += new MouseEventHandler(OnMouseDown);
            MouseMove += new MouseEventHandler(OnMouseMove);
            MouseUp += new MouseEventHandler(OnMouseUp);
        }

        public ElekItemInteger(VideoSwitch vs, ElekBlock block, XmlNode xn)
            : base(vs, xn)
        {
            string pos = xn.Attributes["pos"].Value;
            string[] xy;
            xy = pos.Split(',');
            Location = new Point(block.r.X + int.Parse(xy[0]), block.r.Y + int.Parse(xy[1]));
            Name = xn.Attributes["name"].Value;

            start = 0;
            n = 0;
            // By default the cells form a single row of nb; a disposition of "4,2" lays them out
            // as 4 columns and 2 rows.
            nx = nmax = int.Parse(xn.Attributes["nb"].Value);
            ny = 1;
            if (xn.Attributes["disposition"] != null)
            {
                string dispo = xn.Attributes["disposition"].Value;
                string[] nxny;
                nxny = dispo.Split(',');
                nx = int.Parse(nxny[0]);
                ny = int.Parse(nxny[1]);
            }
            if (xn.Attributes["start"] != null)
            {
                start = int.Parse(xn.Attributes["start"].Value);
            }
            if (xn.Attributes["out"] != null)
            {
                vs_out = xn.Attributes["out"].Value;   
            }
            InitInteger();
        }

        public ElekItemInteger(Elektronika elektronika, ElekBlock block, XmlNode xn)
            : base(elektronika, xn)
        {
            string pos = xn.Attributes["pos"].Value;
            string[] xy;
            xy = pos.Split(',');
            Location = new Point(block.r.X + int.Parse(xy[0]), block.r.Y + int.Parse(xy[1]));
            Name = xn.Attributes["name"].Value;

            start = 0;
            n = 0;
            nx = nmax = int.Parse(xn.Attributes["nb"].Value);
            ny = 1;

            if (xn.Attributes["disposition"] != null)
            {
                string dispo = xn.Attributes["disposition"].Value;
                string[] nxny;
                nxny = dispo.Split(',');
                nx = int.Parse(nxny[0]);
                ny = int.Parse(nxny[1]);
            }
            if (xn.Attributes["start"] != null)
            {
                start = int.Parse(xn.Attributes["start"].Value);
            }
            InitInteger();
        }

        public ElekItemInteger(ElekNode enode)
            : base(enode)
        {
            // max is inclusive, so the count is max+1; for example, max 7 gives 8 cells in a 4x2
            // grid.
            nmax = (((ElekInt)enode.Values[0]).max + 1);
            n = ((ElekInt)enode.Values[0]).value;
            start = 0;

            switch (nmax)
            {
                case 8:
                    nx = 4;
                    ny = 2;
                    break;
                case 12:
                    nx = 4;
                    ny = 3;
                    break;
                case 16:
                    nx = 8;
                    ny = 2;
                    break;
                case 24:
                    nx = 8;
                    ny = 3;
                    break;
                case 32:
                    nx = 8;
                    ny = 4;
                    break;
                default:
                    // Other counts of 16 or more use rows of 16, rounding the row count up (40
                    // gives 16x3); smaller counts use a single row.
                    if (nmax >= 16)
                    {
                        nx = 16;
                        ny = nmax / 16;
                        if (nmax % 16 > 0)
                        {
                            ny++;
                        }
                    }
                    else
                    {
                        nx = nmax;
                        ny = 1;
                    }
                    break;
            }

            InitInteger();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle clientRect = getClientRect();

            int i;
            int w = image.Width / 3;
            int h = image.Height / nmaxb;

            int colIdx = 0;
            for (i = 0; i < nmax; i++)
            {
                // The selected cell draws from column 2 of the bitmap and every other cell from
                // column 0.
                int xs = i == n ? w * 2 : 0;
                int ys = colIdx * h;
                // Cells are laid out row by row; with nx=4, cell 5 lands in column 1, row 1.
                int x = ((i) % nx) * (w+1);
                int y = ((i) / nx) * (h + 1);

                e.Graphics.DrawImage(image, 
                    new Rectangle(clientRect.X + x, clientRect.Y + y, w, h), 
                    new Rectangle(xs, ys, w, h),
                    GraphicsUnit.Pixel);

                colIdx = ( colIdx + 1 ) % nmaxb;
            }        
                
            paintBorder(e.Graphics);
        }

        public override void Send()
        {
            if (enode != null)
            {
                enode.sendValue(n + start);
            }
            if (vs_out != null)
            {
                // D2 pads to two digits, so 7 gives "07" in place of "xx".
                string id = (n+start).ToString("D2");
                string data = vs_out.Replace("xx", id);
                // Writes only when the port is open; otherwise the value is not written.
                if (videoswitch.sport.IsOpen)
                {
                    videoswitch.sport.WriteLine(data);
                }
            }
        }

        public void OnMouseDown(Object sender, MouseEventArgs e)
        {
            Rectangle clientRect = getClientRect();
            if (!EditOnMouseDown(sender, e))
            {
                if (clientRect.Contains(e.Location))
                {
                    Focus();
                    Capture = true;
                    int w = image.Width / 3;
                    int h = image.Height / nmaxb;
                    // Inverse of the paint layout. For example, with w=20, h=10 and nx=4, a click
                    // at content offset 45,12 gives column 45/21=2 and row 12/11=1, so the cell is
                    // 2+4=6.
                    int newN = ((e.X - clientRect.X) / (w+1)) + ((e.Y - clientRect.Y) / (h+1)) * nx;
                    // Clicks on the empty places at the end of the last row select the last cell;
                    // for example, 10 cells in a 4x3 grid turn cell 11 into 9.
                    if (newN >= nmax) // handling n / max value
                    {
                        newN = nmax - 1;
                    }
                    // Clicking the cell that is already selected sends nothing.
                    if (newN != n)
                    {
                        n = newN;
                        if (enode != null)
                        {
                            enode.sendValue(n + start);
                            // Sibling resends through DoChange happen only when a node is linked.
                            DoChange();
                        }
                        if (vs_out != null)
                        {
                            string id = (n + start).ToString("D2");
                            string data = vs_out.Replace("xx", id);
                            if (videoswitch.sport.IsOpen)
                            {
                                videoswitch.sport.WriteLine(data);
                            }
                        }
                        Invalidate();
                    }
                }
            }
        }

        public void OnMouseMove(Object sender, MouseEventArgs e)
        {
            EditOnMouseMove(sender, e);
        }

        public void OnMouseUp(Object sender, MouseEventArgs e)
        {
            if (!EditOnMouseUp(sender, e))
            {
                Capture = false;
            }
        }
    }
}
