/*
 * Opens a serial port set up from an XML element's "port" and "baud" attributes, with lines ending
 * in a carriage return.
 */
using System;
using System.IO.Ports;
using System.Xml;

namespace vstudio2
{
    class VideoSwitch
    {
        public SerialPort sport;
        public XmlNode xn = null;

        public VideoSwitch(XmlNode xn)
        {
            this.xn = xn;
            sport = new SerialPort();
            sport.NewLine = "\r";
            sport.PortName = xn.Attributes["port"].Value;

            // "baud" holds rate, parity, data bits and stop bits separated by commas, for example
            // "9600,N,8,1"; a parity or stop-bit value with no case leaves the port's default.
            String[] baud = xn.Attributes["baud"].Value.Split(',');
            sport.BaudRate = int.Parse(baud[0]);
            sport.DataBits = int.Parse(baud[2]);
            if (baud[1] == "N") sport.Parity = Parity.None; else if(baud[1] == "E") sport.Parity = Parity.Even; else if(baud[1] == "O") sport.Parity = Parity.Odd; 
            if (baud[3] == "1") sport.StopBits = StopBits.One; else if(baud[3] == "2") sport.StopBits = StopBits.Two; else if(baud[3] == "0") sport.StopBits = StopBits.None;

            // Open failures are swallowed, so the object can exist with its port closed.
            try
            {
                sport.Open();
            }
            catch (Exception e) { }
        }

        ~VideoSwitch()
        {
            sport.Close();
        }

    }
}
