/*
 * Checks two host helpers of PlatformApi: that GetLocalIP reports success with an IPv4 address,
 * and that startProcess launches a shell script, seen through the file the script creates.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Net.Helper;
using Xunit;

namespace Helper.Tests {

    public class HostTests {

        [Fact]
        public void LocalIpIsAnIPv4Address() {
            string result;
            Assert.True(PlatformApi.GetLocalIP(out result));
            Assert.Equal(AddressFamily.InterNetwork, IPAddress.Parse(result).AddressFamily);
        }

        [Fact]
        public void StartedScriptRuns() {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string script = Path.Combine(dir, "touch.sh");
            string made = Path.Combine(dir, "made");
            File.WriteAllText(script, "#!/bin/sh\ntouch '" + made + "'\n");
            // The script needs the execute bit to be started directly, so this test needs a
            // Unix-like host with sh and chmod.
            Process.Start("chmod", "+x " + script).WaitForExit();

            PlatformApi.startProcess(script);
            // The script runs as a separate process, so the file is polled for up to ten seconds,
            // 100 tries of 100 ms, instead of being checked once.
            for (int i = 0; i < 100 && !File.Exists(made); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(made));
            Directory.Delete(dir, true);
        }
    }

}
