/*
 * Drives the panel by invoking its controls' protected mouse handlers through reflection, then
 * waits with Sent for the engine to print what was sent. The printed paths carry no engine name.
 * Covers building from a written init.xml, each control type, the controls built for an engine
 * with no block, the node listing on right-click, dragging in edit mode, and closing every
 * connection when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using vstudio2;
using Xunit;

/// <summary>
/// The jobs of the panel, on the init.xml that ships beside the exe and the engine stand-in.
/// </summary>
public class PanelTests : PanelTest
{
    [Fact]
    public void StartBuildsThePanelFromInitXml()
    {
        // One engine whose single block sits at 10,20 and holds one float at 5,6.
        Open("<vstudio2><elektronika name=\"studio\" ip=\"127.0.0.1\"><block pos=\"10,20\">"
            + "<float link=\"studio\\mixer\\fade\" name=\"written\" pos=\"5,6\"/></block></elektronika></vstudio2>");
        Assert.True(form.Visible);
        // Since xml is given, Open does not wait for the tree, and only that one control exists.
        Assert.Single(panel.Controls);
        // The block position plus the item position: (10 + 5, 20 + 6).
        Assert.Equal(new Point(15, 26), Item<ElekItemFloat>("written").Location);
    }

    [Fact]
    public void ButtonPressHoldsOneTwoStatesToggleAndIntegerSendsIt()
    {
        Open();
        ElekItemButton flash = Item<ElekItemButton>("flash");
        // A press button sends 1 on down and 0 on up.
        Mouse(flash, "Down", 10, 10);
        Sent("\\mixer\\flash 1");
        Mouse(flash, "Up", 10, 10);
        Sent("\\mixer\\flash 0");
        ElekItemButton freeze = Item<ElekItemButton>("freeze");
        // A 2states button: the first down and up send 1, and the next down sends 0.
        Mouse(freeze, "Down", 10, 10);
        Mouse(freeze, "Up", 10, 10);
        Sent("\\mixer\\freeze 1");
        Mouse(freeze, "Down", 10, 10);
        Sent("\\mixer\\freeze 0");
        Mouse(Item<ElekItemButton>("clip 5"), "Down", 10, 10);
        Sent("\\deck\\clip 5");
    }

    [Fact]
    public void FloatKnobDragUpRaisesTheValue()
    {
        Open();
        ElekItemFloat fade = Item<ElekItemFloat>("fade");
        // Dragging up 10 pixels takes fade from the tree's 0.5 to 0.6.
        Mouse(fade, "Down", 12, 12);
        Mouse(fade, "Move", 12, 2);
        Sent("\\mixer\\fade 0.6");
    }

    [Fact]
    public void ColourDragRightShiftsTheHue()
    {
        Open();
        ElekItemColor tint = Item<ElekItemColor>("tint");
        Mouse(tint, "Down", 12, 12);
        Mouse(tint, "Move", 42, 12);
        // Orange, hue 30, turns yellow at hue 60.
        Sent("\\mixer\\tint FFFFFF00");
        // A double-click opens the colour dialog, closed here as soon as it shows.
        Form dialog = null;
        // A WinForms Timer ticks on the UI thread while the dialog's modal loop runs, so it can
        // find and close the dialog that the double-click opened.
        Timer t = new Timer();
        t.Tick += (sender, e) =>
        {
            foreach (Form f in Application.OpenForms)
            {
                if (f != form) dialog = f;
            }
            if (dialog != null) dialog.Close();
        };
        t.Start();
        Mouse(tint, "DoubleClick", 12, 12);
        t.Stop();
        Assert.NotNull(dialog);
    }

    [Fact]
    public void IntegerGridSendsTheCellAndMakesTheChangedControlResend()
    {
        Open();
        // Cells of 16x12 and a pixel between, four to a row: the third of the second row.
        Mouse(Item<ElekItemInteger>("clip"), "Down", 42, 21);
        Sent("\\deck\\clip 6");
        // The changed control's resend of the position pad is awaited as well.
        Sent("\\fx\\position 0 0");
    }

    [Fact]
    public void PadMarkerFollowsThePointerInsideThePad()
    {
        Open();
        ElekItemPad pad = Item<ElekItemPad>("position");
        Mouse(pad, "Down", 20, 100);
        Mouse(pad, "Move", 40, 80);
        Sent("\\fx\\position 0.2 0.2");
        Bitmap b = Paint(pad);
        // The marker is half the pad, a fifth of the way right and up from the bottom-left.
        Assert.Equal(Color.Aquamarine.ToArgb(), b.GetPixel(50, 100).ToArgb());
        Assert.NotEqual(Color.Aquamarine.ToArgb(), b.GetPixel(50, 30).ToArgb());
    }

    [Fact]
    public void TextEditorSendsItsTextWhenLeft()
    {
        Open();
        ElekItemText text = Item<ElekItemText>("");
        Mouse(text, "Down", 5, 5);
        // While editing, the TextBox is the item's only child.
        TextBox box = (TextBox)text.Controls[0];
        box.Text = "Good night";
        // OnLostFocus is protected, so it is invoked through reflection.
        typeof(Control).GetMethod("OnLostFocus", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(box, new object[] { EventArgs.Empty });
        Sent("\\fx\\title Good night");
        // Leaving also removes the TextBox.
        Assert.Empty(text.Controls);
    }

    /// <summary>
    /// The controls of the engine named auto, the one built from the tree rather than from blocks.
    /// </summary>
    List<ElekItem> Built()
    {
        List<ElekItem> items = new List<ElekItem>();
        foreach (ElekItem item in panel.Controls)
        {
            if (item.elektronika != null && item.elektronika.Name == "auto") items.Add(item);
        }
        return items;
    }

    [Fact]
    public void EngineWithoutBlockGetsOneTitledControlPerNodeOnceEachUpdate()
    {
        Open();
        // The tree has seven nodes whose type gets a control.
        Assert.True(Pump(() => Built().Count == 7));
        List<ElekItem> items = Built();
        string[] kinds = { "Float fade", "Button flash", "Button freeze", "Color tint", "Integer clip", "Pad position", "Text title" };
        for (int i = 0; i < kinds.Length; i++)
        {
            // Substring(8) drops the eight-letter ElekItem prefix of the class name.
            Assert.Equal(kinds[i], items[i].GetType().Name.Substring(8) + " " + items[i].enode.Name);
        }
        // The title strip holds the node's name.
        Bitmap b = Paint(items[0]);
        bool drawn = false;
        for (int x = 3; x < b.Width - 3; x++)
        {
            // Any pixel on this row, 5 from the bottom, that differs from the strip colour means
            // the name was drawn.
            drawn |= b.GetPixel(x, b.Height - 5).ToArgb() != Color.DarkGoldenrod.ToArgb();
        }
        Assert.True(drawn);
        // After Refresh the old controls are disposed and the count is still seven, so a rebuild
        // replaces controls rather than adding to them.
        items[0].elektronika.Refresh();
        Assert.True(Pump(() => items[0].IsDisposed));
        Assert.Equal(7, Built().Count);
    }

    [Fact]
    public void RightClickWritesOneLinePerNode()
    {
        Open();
        Assert.True(Pump(() => Built().Count == 7));
        // A right-click on the background writes elektronika_nodes.txt into the form's root
        // folder.
        Mouse(panel, "Click", 900, 600, MouseButtons.Right);
        string[] lines = File.ReadAllLines(Path.Combine(dir, "elektronika_nodes.txt"));
        // 22 lines across both engines, each a path and its type signature.
        Assert.Equal(22, lines.Length);
        Assert.Contains("studio : ,", lines);
        Assert.Contains("studio\\mixer\\fade : ,f", lines);
        Assert.Contains("auto\\fx\\position : ,ff", lines);
    }

    [Fact]
    public void DoubleClickOnTheBackgroundSwitchesEditModeAndControlsAreDragged()
    {
        Open();
        ElekItemFloat fade = Item<ElekItemFloat>("fade");
        Point p = fade.Location;
        // The first background double-click turns edit on. A drag by (20, 10) then moves the
        // control instead of changing its value.
        Mouse(panel, "DoubleClick", 900, 600);
        Mouse(fade, "Down", 5, 5);
        Mouse(fade, "Move", 25, 15);
        Mouse(fade, "Up", 25, 15);
        Assert.Equal(new Point(p.X + 20, p.Y + 10), fade.Location);
        // A second double-click turns edit off again.
        Mouse(panel, "DoubleClick", 900, 600);
        Assert.False(fade.edit);
    }

    [Fact]
    public void ClosingTheWindowStopsEveryEngineLink()
    {
        Open();
        form.Close();
        int links = 0;
        // Each "connected" line names a peer, and a matching "closed" line must follow.
        foreach (string line in Log().Split('\n'))
        {
            if (!line.StartsWith("connected ")) continue;
            links++;
            Assert.True(Pump(() => Log().Contains("closed " + line.Substring(10))));
        }
        // Two links: one for each engine in the shipped init.xml.
        Assert.Equal(2, links);
    }
}
