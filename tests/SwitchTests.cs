/*
 * Tests that clicking an integer cell in a video-switcher panel writes its formatted command to a
 * bash stub serving the port, while a click on a switcher whose port path does not exist sends
 * nothing to that stub. The stub starts first, the panel is loaded from inline XML, both items are
 * clicked, and the stub's first output line is checked.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using vstudio2;
using Xunit;

public class SwitchTests : PanelTest
{
    [Fact]
    public void ASwitcherCellWritesItsCommandAndAPortThatFailedDropsIt()
    {
        string port = Path.Combine(dir, "switch");
        ProcessStartInfo start = new ProcessStartInfo("bash", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/switch/switch.sh") + " " + port);
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        Process stub = Process.Start(start);
        try
        {
            // The panel is opened only once the stub has created the port path.
            Assert.True(Pump(() => File.Exists(port)));
            Open("<vstudio2><videoswitch port=\"" + port + "\" baud=\"9600,N,8,1\"><block pos=\"0,0\">"
                + "<integer name=\"input\" pos=\"0,0\" nb=\"8\" start=\"1\" out=\"*xxS\"/></block></videoswitch>"
                + "<videoswitch port=\"" + dir + "/none\" baud=\"9600,N,8,1\"><block pos=\"0,40\">"
                + "<integer name=\"lost\" pos=\"0,0\" nb=\"8\" out=\"*xxS\"/></block></videoswitch></vstudio2>");
            Mouse(Item<ElekItemInteger>("lost"), "Down", 42, 5);
            // The third cell, plus start.
            Mouse(Item<ElekItemInteger>("input"), "Down", 42, 5);
            // Cell index 2 plus start 1 gives 3, filling "xx" of "*xxS" as "*03S".
            Task<string> line = stub.StandardOutput.ReadLineAsync();
            // The five-second bound makes a missing write fail the test instead of hanging it.
            Assert.True(line.Wait(5000));
            Assert.Equal("*03S", line.Result);
        }
        finally
        {
            // Kills the stub by its port path even when an assertion fails.
            Process.Start("pkill", "-f " + port).WaitForExit();
        }
    }
}
