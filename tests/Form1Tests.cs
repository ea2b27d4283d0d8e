/*
 * Drives Form1's printer setup against a WMI store kept as files in a fresh temp folder, then
 * reads back the printer files to check their properties. The constructor seeds drivers.txt for
 * the local machine and for a "server" subfolder, then points WMI_STORE at the folder, so every
 * ManagementScope built in a test resolves there. One test runs the built program under mono and
 * expects it to exit unaided; the others call AddPrinter and WMIHelper directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using Install_Printer;
using Xunit;

namespace Install_Printer.Tests
{
    public class Form1Tests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own store.
        /// </summary>
        private readonly string store = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public Form1Tests()
        {
            Directory.CreateDirectory(Path.Combine(this.store, "server"));
            File.WriteAllText(Path.Combine(this.store, "drivers.txt"), "Xerox Phaser 1235 PS\n");
            File.WriteAllText(Path.Combine(this.store, "server", "drivers.txt"), "Xerox Phaser 1235 PS\n");
            // This must be set before any Form1 is created, because ManagementScope reads
            // WMI_STORE in its constructor.
            Environment.SetEnvironmentVariable("WMI_STORE", this.store);
        }

        /// <summary>
        /// Machine "" reads from the store root, the local machine, and "server" reads its
        /// subfolder; name is the printer's DeviceID.
        /// </summary>
        private string[] Printer(string machine, string name)
        {
            return File.ReadAllLines(Path.Combine(this.store, machine, name));
        }

        [Theory]
        [InlineData("Xerox Phaser 1235 PS\n", "Xerox Phaser 1235 PS")]
        [InlineData("Xerox Phaser 1235 PS\nXerox Phaser 6120 PS\nPDF Cube\n", "PDF Cube")]
        public void StartAddsThePrinterWithTheFirstInstalledDriverAndExits(string drivers, string expected)
        {
            // Replaces the local driver list, so each data row controls which drivers the program
            // can see.
            File.WriteAllText(Path.Combine(this.store, "drivers.txt"), drivers);
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Install_Printer.exe") + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.EnvironmentVariables["WMI_STORE"] = this.store;

            using (Process process = Process.Start(start))
            {
                // Both pipes are drained before waiting, so a full pipe cannot block the child
                // process.
                string output = process.StandardOutput.ReadToEndAsync().Result + process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(10000), "the program did not exit by itself");
                Assert.DoesNotContain("Exception", output);
            }
            string[] printer = this.Printer("", "PDF Cube");
            Assert.Contains("DriverName=" + expected, printer);
            Assert.Contains("PortName=File:", printer);
        }

        [Fact]
        public void AddPrinterEndsThePortWithAColonAndSharesUnderItsName()
        {
            Form1 form = new Form1();

            Assert.True(form.AddPrinter("Office", "Xerox Phaser 1235 PS", "File", true));
            Assert.True(form.AddPrinter("Hall", "Xerox Phaser 1235 PS", "", false));

            // Put writes one line per property set. Port "File" gains a colon, and the empty port
            // becomes "LPT1:".
            Assert.Equal(new[] { "PortName=File:", "DriverName=Xerox Phaser 1235 PS", "DeviceID=Office", "Shared=True", "ShareName=Office" }, this.Printer("", "Office"));
            Assert.Equal(new[] { "PortName=LPT1:", "DriverName=Xerox Phaser 1235 PS", "DeviceID=Hall" }, this.Printer("", "Hall"));
        }

        [Fact]
        public void AddPrinterWithAnUnknownDriverReturnsFalseAndAddsNothing()
        {
            // Put throws when the driver is not in drivers.txt, and AddPrinter is expected to turn
            // that into false.
            Assert.False(new Form1().AddPrinter("Office", "PDF Cube", "File:", false));
            Assert.False(File.Exists(Path.Combine(this.store, "Office")));
        }

        [Fact]
        public void WMIHelperPointsAddPrinterAtTheServerOnlyWithAllThreeValues()
        {
            Form1 form = new Form1();

            form.WMIHelper("server", "admin", "secret");
            Assert.True(form.AddPrinter("Remote", "Xerox Phaser 1235 PS", "File:", false));
            // With the password empty, the scope falls back to the local root.
            form.WMIHelper("server", "admin", "");
            Assert.True(form.AddPrinter("Local", "Xerox Phaser 1235 PS", "File:", false));

            Assert.Contains("DeviceID=Remote", this.Printer("server", "Remote"));
            Assert.Contains("DeviceID=Local", this.Printer("", "Local"));
            Assert.False(File.Exists(Path.Combine(this.store, "Remote")));
            Assert.False(File.Exists(Path.Combine(this.store, "server", "Local")));
        }
    }
}
