/*
 * Tests the link to the engine. After Open, the tree the engine serves must fill the nodes, values
 * and tooltips of the shipped init.xml controls. After the engine restarts on the same port, the
 * link must be made again and the tree read anew. OscMessage must turn each argument type into the
 * exact expected bytes and back, and must decode an image argument.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using vstudio2;
using Xunit;

public class EngineLinkTests : PanelTest
{
    [Fact]
    public void TheTreeArrivesAndLinksEachControl()
    {
        Open();
        ElekItemFloat knob = Item<ElekItemFloat>("fade");
        Elektronika studio = knob.elektronika;
        // Node paths begin with the engine's name.
        ElekNode fade = studio.getNode("studio\\mixer\\fade");
        ElekFloat f = (ElekFloat)fade.Values[0];
        Assert.Equal(new object[] { ",f", 0f, 1f, 0.5f, "" }, new object[] { fade.Type, f.min, f.max, f.value, fade.Ui });
        // The tooltip is the full path, a CRLF, then the node's documentation.
        Assert.Equal("studio\\mixer\\fade\r\nCrossfade between the decks", Form1.form.tooltip.GetToolTip(knob));
        ElekNode clip = studio.getNode("studio\\deck\\clip");
        ElekInt i = (ElekInt)clip.Values[0];
        Assert.Equal(new object[] { ",i", 0, 7, 2 }, new object[] { clip.Type, i.min, i.max, i.value });
        Assert.Equal("press", studio.getNode("studio\\mixer\\flash").Ui);
        Assert.Equal(Color.FromArgb(255, 255, 128, 0), studio.getNode("studio\\mixer\\tint").Values[0]);
        Assert.Equal(0.5f, ((ElekFloat)studio.getNode("studio\\fx\\position").Values[1]).value);
        Assert.Equal("Hello", studio.getNode("studio\\fx\\title").Values[0]);
        // The engine name alone gives no node.
        Assert.Null(studio.getNode("studio"));
    }

    [Fact]
    public void ADroppedConnectionIsMadeAgainAndTheTreeReadAnew()
    {
        Open();
        ElekItemFloat knob = Item<ElekItemFloat>("fade");
        ElekNode before = knob.enode;
        // The new engine listens on the same port, so OscWriter's retry loop, which sleeps one
        // second between tries, finds it well inside Pump's ten seconds.
        engine.Stop();
        engine = new Engine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tree.xml"));
        engine.Start(IPAddress.Loopback, OscWriter.PORT);
        // Waiting for a different ElekNode shows the tree was read again rather than kept.
        Assert.True(Pump(() => knob.enode != null && knob.enode != before));
        Assert.Equal(0.5f, ((ElekFloat)knob.enode.Values[0]).value);
    }

    [Fact]
    public void EachArgumentTypeCrossesTheCodec()
    {
        OscMessage m = new OscMessage("\\a\\b");
        m.values.AddRange(new object[] { 0.25f, 7, "text", Color.FromArgb(1, 2, 3, 4) });
        MemoryStream s = new MemoryStream();
        m.Write(s);
        // The expected bytes: size 36, a 4-byte pattern plus 4 NULs, a 5-byte tag string plus 3,
        // then the float, the int, a 4-byte string plus 4 NULs, and the colour's four bytes.
        byte[] b = s.ToArray();
        // OSC 1.0 layout behind a big-endian size.
        Assert.Equal(new byte[] { 0, 0, 0, 36, 92, 97, 92, 98, 0, 0, 0, 0, 44, 102, 105, 115, 114, 0, 0, 0,
            62, 128, 0, 0, 0, 0, 0, 7, 116, 101, 120, 116, 0, 0, 0, 0, 2, 3, 4, 1 }, b);
        // Write left the position at the end, so rewind before reading back.
        s.Position = 0;
        OscMessage r = OscMessage.Read(s);
        Assert.Equal(m.pattern, r.pattern);
        Assert.Equal(m.values.ToArray(), r.values.ToArray());
        // One message was written, so the second Read hits the end and gives null.
        Assert.Null(OscMessage.Read(s));

        // An image arrives as 'j', read like a blob.
        MemoryStream png = new MemoryStream();
        new Bitmap(3, 2).Save(png, ImageFormat.Png);
        MemoryStream j = new MemoryStream();
        // Built by hand because Write has no image form: a four-byte size placeholder, then a
        // 4-byte pattern and a 4-byte tag string.
        j.Write(new byte[] { 0, 0, 0, 0, 92, 106, 0, 0, 44, 106, 0, 0 }, 0, 12);
        j.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)png.Length)), 0, 4);
        png.WriteTo(j);
        // Pads with (4 - len % 4) % 4 bytes, giving 0 when already aligned, as the reader's
        // rounding expects.
        j.Write(new byte[4], 0, (int)(4 - png.Length % 4) % 4);
        b = j.ToArray();
        // Fills the size prefix the same way Write does.
        BitConverter.GetBytes(IPAddress.HostToNetworkOrder(b.Length - 4)).CopyTo(b, 0);
        Bitmap image = (Bitmap)OscMessage.Read(new MemoryStream(b)).values[0];
        Assert.Equal(new Size(3, 2), image.Size);
    }
}
