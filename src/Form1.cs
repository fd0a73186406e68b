/*
 * Main window. On load it reads init.xml from the startup folder and passes each elektronika and
 * videoswitch node to the interface control, keeping the Elektronika objects so they can be
 * disposed on close and written to a snapshot file on a right click. Registration compares the key
 * box with MD5 hex digests built from the serial and computer ID. A full or demo match shows the
 * interface, but in demo mode a one-second timer hides it again after 600 ticks.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Diagnostics;

namespace vstudio2
{
	internal partial class Form1 : Form
	{
		/// <summary>
		/// Set by the constructor, so other code can reach the most recently created window
		/// statically.
		/// </summary>
		public static Form1 form=null;
		public string root;
		XmlNode xn=null;
		/// <summary>
		/// Holds only Elektronika objects, not video switches, so closing and snapshots reach just
		/// those.
		/// </summary>
		ArrayList elektrolist;
		public ToolTip tooltip;
        XmlDocument xreg;
        bool demo;
        int demotick;
		public Form1()
		{
            demotick = 0;
            demo = false;
			elektrolist=new ArrayList();
			form=this;
			root=Application.StartupPath;
			tooltip=new ToolTip();
			InitializeComponent();
            // A WinForms timer raises Tick on the UI thread, so t_Tick can show and hide controls
            // directly.
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
            t.Tick += new EventHandler(t_Tick);
            t.Interval = 1000;
            t.Start();
        }
        void t_Tick(object sender, EventArgs e)
        {

            if (demo)
            {
                // Counting stops at 600 (about ten minutes at 1000 ms), and every later tick hides
                // the interface again.
                if (demotick < 600)
                {
                    demotick++;
                }
                else
                {
                    
                    register.Show();
                    elekInterface.Hide();
                }
            }
        }
		~Form1()
		{
			elektrolist.Clear();
		}
        void loadXReg()
        {
            xreg = new XmlDocument();
            try
            {
                // If reg.xml is missing or malformed, the catch builds an empty reg element with
                // serial and key children, so the lookups below always find their nodes.
                xreg.Load(root + "\\reg.xml");
            }
            catch (Exception)
            {
                XmlNode n = xreg.CreateElement("reg");
                xreg.AppendChild(n);
                n.AppendChild(xreg.CreateElement("serial"));
                n.AppendChild(xreg.CreateElement("key"));
            }
            // Hashing a fixed prefix with the machine ID gives a value that differs between
            // machines but stays the same across runs.
            computer.Text = getMD5("this is pribera"+ComputerInfo.getID());
            serial.Text = xreg["reg"]["serial"].InnerText;
            key.Text = xreg["reg"]["key"].InnerText;
        }
        void saveXReg()
        {
            XmlWriterSettings s = new XmlWriterSettings();
            s.Indent = true;
            s.Encoding = Encoding.UTF8;
            XmlWriter w = XmlWriter.Create(root + "\\reg.xml", s);
            xreg.WriteContentTo(w);
            w.Flush();
            w.Close();
        }
        bool CheckRegister()
        {
            string s = serial.Text;
            string c = computer.Text;
            string k = key.Text;
            // The full key depends on both the serial and the computer ID, so the same key fails
            // on a machine with a different ID.
            string rk = getMD5("this is pribera" + s + "full" + c);
            return rk == k;
        }
        bool CheckDemo()
        {
            string s = serial.Text;
            string c = computer.Text;
            string k = key.Text;
            // The demo key depends on the serial alone, so it matches on any machine.
            string rk = getMD5("this is pribera" + s + "demo");
            return rk == k;
        }
        void Check()
        {
            demo = CheckDemo();
            if (demo)
            {
                // The IndexOf guards keep repeated checks from appending the suffix twice.
                if (this.Text.IndexOf("- demo") == -1)
                {
                    this.Text += "- demo";
                }              
            }
            else 
            {
                if (this.Text.IndexOf("- demo") != -1)
                {
                    this.Text = this.Text.Replace("- demo", "");
                }
            }
            // Any match shows the interface; otherwise only the registration box stays visible.
            if (CheckRegister() || demo)
            {
                
                register.Hide();
                elekInterface.Show();
            }
            else
            {
                register.Show();
                elekInterface.Hide();
            }
        }
		private void Form1_Load(object sender, EventArgs e)
		{
            this.DoubleBuffered = true;
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            // Starts with the interface visible; only Check or the demo timer changes this.
            elekInterface.Show();
            register.Hide();
			readXml();
            WindowState = FormWindowState.Maximized;
		}
		private void Form1_FormClosing(object sender, FormClosingEventArgs e)
		{
			foreach(Elektronika ele in elektrolist)
			{
				ele.Dispose();
			}
			e.Cancel=false;
		}
		private void Form1_Resize(object sender, EventArgs e)
		{
            SuspendLayout();
            ResumeLayout();
		}
		private void readXml()
		{
			XmlTextReader tr=null;
			XmlDocument xml=new XmlDocument();
			try
			{
				// Load errors are swallowed, which leaves DocumentElement null, so nothing is
				// added. Dropping whitespace lets the sibling walk below visit element nodes
				// directly.
				tr=new XmlTextReader(root+@"\init.xml");
				tr.WhitespaceHandling=WhitespaceHandling.None;
				xml.Load(tr);
			}
			catch(Exception e) 
			{
				e.GetType();
			}
			finally
			{
				if(tr!=null) tr.Close();
			}
			if(xml.DocumentElement!=null)
			{
				XmlNode n=xml.DocumentElement;
				// Any other root name leaves xn null, and the interface stays empty.
				if(n.Name=="vstudio2")
				{
					xn=n;
				}
			}
            if (xn != null)
            {
                for (XmlNode i = xn.FirstChild; i != null; i = i.NextSibling)
                {
                    if (i.Name == "elektronika")
                    {
                        Elektronika elektro = new Elektronika(i);
                        elektrolist.Add(elektro);
                        elekInterface.Add(elektro);
                    }
                    else if (i.Name == "videoswitch")
                    {
                        VideoSwitch v = new VideoSwitch(i);
                        elekInterface.Add(v);
                    }
                }
            }
		}
		private void snapshot_Click(object sender, EventArgs e)
		{
			// Overwrites the file each time, and each Elektronika writes its own part through
			// Snapshot.
			StreamWriter log=new StreamWriter(root+@"\elektronika_nodes.txt");
			foreach(Elektronika ele in elektrolist)
			{
				ele.Snapshot(log);
			}
			log.Close();
			log.Dispose();
		}

        private void okRegister_Click(object sender, EventArgs e)
        {
            // Updates only the in-memory document; saveXReg is what writes it to disk.
            xreg["reg"]["serial"].InnerText = serial.Text;
            xreg["reg"]["key"].InnerText = key.Text;
           
            Check();
        }
        public static string getMD5(string s)
        {
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider(); 
            byte[] b = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(s));
            string r="";
            for (int i = 0; i < b.Length; i++)
            {
                // X2 turns each byte into two uppercase hex digits (for example, 10 becomes "0A"),
                // giving 32 characters for MD5's 16 bytes; the == comparisons with the key are
                // therefore case-sensitive.
                r += b[i].ToString("X2"); 
            }
            return r;
        }

        private void elekInterface_MouseClick(object sender, MouseEventArgs e)
        {
			// A right click on either the interface or the form writes a snapshot.
			if(e.Button==MouseButtons.Right)
			{
				snapshot_Click(sender,e);
			}
        }

        private void Form1_MouseClick(object sender, MouseEventArgs e)
        {
			if(e.Button==MouseButtons.Right)
			{
				snapshot_Click(sender,e);
			}
        }
    }
}
