using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using vstudio2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the engine stand-in on OscWriter's port, catches what it prints, and opens
/// Form1 on an init.xml in a folder of its own, as the program starts.
/// </summary>
public class PanelTest : IDisposable
{
    internal Engine engine;
    internal TextWriter output;
    internal StringWriter log;
    internal Form1 form;
    internal ElekInterface panel;
    internal string dir;

    public PanelTest()
    {
        log = new StringWriter();
        output = TextWriter.Synchronized(log);
        Console.SetOut(output);
        engine = new Engine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tree.xml"));
        engine.Start(IPAddress.Loopback, OscWriter.PORT);
        dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
    }

    /// <summary>
    /// Opens the window on the given init.xml, or on the one that ships beside the exe and then
    /// waits until the engine's tree has linked its controls.
    /// </summary>
    internal void Open(string xml = null)
    {
        string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "init.xml");
        File.WriteAllText(Path.Combine(dir, "init.xml"), xml ?? File.ReadAllText(shipped));
        form = new Form1();
        form.root = dir;
        form.Show();
        panel = (ElekInterface)form.Controls["elekInterface"];
        if (xml == null)
        {
            Assert.True(Pump(() => Item<ElekItemFloat>("fade").enode != null));
        }
    }

    internal static bool Pump(Func<bool> until)
    {
        DateTime end = DateTime.Now.AddSeconds(10);
        while (!until() && DateTime.Now < end)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        return until();
    }

    internal string Log()
    {
        lock (output)
        {
            return log.ToString();
        }
    }

    /// <summary>
    /// Waits for the engine stand-in to print the line, "path values".
    /// </summary>
    internal void Sent(string line)
    {
        Assert.True(Pump(() => Log().Contains(line + Environment.NewLine)), "not sent: " + line + "\n" + Log());
    }

    internal static void Mouse(Control c, string what, int x, int y, MouseButtons b = MouseButtons.Left)
    {
        typeof(Control).GetMethod("OnMouse" + what, BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(c, new object[] { new MouseEventArgs(b, 1, x, y, 0) });
    }

    /// <summary>
    /// What the control draws, through its own OnPaint.
    /// </summary>
    internal static Bitmap Paint(Control c)
    {
        Bitmap b = new Bitmap(c.Width, c.Height);
        using (Graphics g = Graphics.FromImage(b))
        {
            typeof(Control).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(c, new object[] { new PaintEventArgs(g, c.ClientRectangle) });
        }
        return b;
    }

    internal T Item<T>(string name) where T : ElekItem
    {
        foreach (ElekItem item in panel.Controls)
        {
            if (item is T && item.Name == name) return (T)item;
        }
        return null;
    }

    public void Dispose()
    {
        if (form != null && !form.IsDisposed)
        {
            form.Close();
        }
        engine.Stop();
        Directory.Delete(dir, true);
    }
}
