/*
 * Button widget whose state v is 0 or 1; it paints a light square when v is 1 and a black one
 * otherwise. In press mode a mouse down sends 1 and the mouse up sends 0. In 2states mode each
 * mouse down flips the state and the mouse up does nothing. The button is built either from an XML
 * element (type, integer, name, pos) or from a node whose Ui chooses the mode.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;

namespace vstudio2
{
    /// <summary>
    /// Momentary or toggle button. Its value is 0 or 1, or a fixed integer sent in its place.
    /// </summary>
    class ElekItemButton : ElekItem
    {
        public enum buttonType
        { 
            bPRESS,
            b2STATES,
        };
        private float v;
        private buttonType bType;
        /// <summary>
        /// -1 means no integer: Send then sends v, otherwise it sends intval in its place. The
        /// mouse-up in press mode calls sendValue(v) directly, so 0 is sent there even when intval
        /// is set.
        /// </summary>
        private int intval;

        private void InitButton()
        {
            intval = -1;
            bType = buttonType.bPRESS;
            v = 0;

            setSize(24, 24);
            MouseDown += new MouseEventHandler(OnMouseDown);
            MouseMove += new MouseEventHandler(OnMouseMove);
            MouseUp += new MouseEventHandler(OnMouseUp);
        }

        public ElekItemButton(Elektronika elektronika, ElekBlock block, XmlNode xn)
            : base(elektronika, xn)
        {
            InitButton();
            if (xn.Attributes["type"] != null)
            {
                // Any "type" value other than "2states" keeps press mode.
                if (xn.Attributes["type"].Value == "2states")
                {
                    bType = buttonType.b2STATES;
                }
            }
            if (xn.Attributes["integer"] != null)
            {
                intval = int.Parse(xn.Attributes["integer"].Value);
            }
            Name = xn.Attributes["name"].Value;
            string pos = xn.Attributes["pos"].Value;
            string[] xy;
            xy = pos.Split(',');
            // "pos" is "x,y" relative to the block's rectangle; for example, "10,5" with the block
            // at 100,40 places the button at 110,45.
            Location = new Point(block.r.X + int.Parse(xy[0]), block.r.Y + int.Parse(xy[1]));
        }

        public ElekItemButton(ElekNode enode)
            : base(enode)
        {
            InitButton();
            this.enode = enode;
            // Any Ui value other than "press" gives a two-state button.
            bType = (enode.Ui == "press") ? buttonType.bPRESS : buttonType.b2STATES;
            // The starting state comes from the node's first value, which is expected to be an
            // ElekFloat.
            v = ((ElekFloat)enode.Values[0]).value;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle clientRect = getClientRect();

            // Uses an exact comparison with 1.0, so any other value paints black.
            e.Graphics.FillRectangle((v == 1.0) ? Brushes.LightGoldenrodYellow : Brushes.Black, clientRect);
            paintBorder(e.Graphics);
        }

        public override void Send()
        {
            if (enode != null)
            {
                if (intval == -1)
                {
                    enode.sendValue(v);
                }
                else
                {
                    enode.sendValue(intval);
                }
            }
        }

        public void OnMouseDown(Object sender, MouseEventArgs e)
        {
            if (!EditOnMouseDown(sender, e))
            {
                // Only clicks inside the content area act, not clicks on the border or title.
                if (getClientRect().Contains(e.Location))
                {
                    Focus();
                    Capture = true;
                    switch (bType)
                    {
                        case buttonType.bPRESS:
                            v = 1.0f;
                            break;
                        case buttonType.b2STATES:
                            // Flips between 0 and 1; a value that is neither becomes 1.
                            v = ((v == 1.0) ? 0.0f : 1.0f);
                            break;
                    }
                    if (enode != null)
                    {
                        Send();
                    }
                    Invalidate();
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
                // Runs for any mouse up outside edit mode, so in press mode 0 is sent even if the
                // mouse down landed outside the content area.
                Capture = false;
                switch (bType)
                {
                    case buttonType.bPRESS:
                        v = 0.0f;
                        if (enode != null)
                        {
                            enode.sendValue(v);
                        }
                        Invalidate();
                        break;
                    case buttonType.b2STATES:
                        break;
                }
            }
        }
    }
}
