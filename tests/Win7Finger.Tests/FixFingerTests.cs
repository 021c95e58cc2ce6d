/*
 * Runs the program with argument 1 against a devices.txt whose lines give a state followed by
 * hardware IDs. Only the device with a USB\VID_1C7A&PID_0603 ID should be disabled and then
 * re-enabled. The steps land in devices.log and in the event log.
 */
using System.IO;
using Xunit;

namespace Win7Finger.Tests
{
    public class FixFingerTests
    {
        [Fact]
        public void DisablesAndEnablesTheReaderOnly()
        {
            Win7FingerRun run = new Win7FingerRun();
            File.WriteAllLines(run.File("devices.txt"), new[] {
                @"enabled PCI\VEN_8086&DEV_15B7",
                @"enabled USB\VID_1C7A&PID_0603&REV_0200 USB\VID_1C7A&PID_0603",
                @"disabled USB\VID_046D&PID_C52B" });

            Assert.Equal(0, run.Start("1"));
            // Each log line names the device by its first hardware ID, then the new state, in the
            // order the changes happened.
            Assert.Equal(new[] { @"USB\VID_1C7A&PID_0603&REV_0200 disabled", @"USB\VID_1C7A&PID_0603&REV_0200 enabled" },
                File.ReadAllLines(run.File("devices.log")));
            // The reader ends up enabled again, with its line in devices.txt unchanged.
            Assert.Contains(@"enabled USB\VID_1C7A&PID_0603&REV_0200 USB\VID_1C7A&PID_0603", File.ReadAllLines(run.File("devices.txt")));
            Assert.Equal(new[] { "Fix Finger", "Disable Finger", "Enable Finger" }, run.OutLog());
        }

        [Fact]
        public void ChangesNothingWithoutTheReader()
        {
            Win7FingerRun run = new Win7FingerRun();
            // PID_0604 differs from the reader's ID, so no device matches and devices.log is never
            // created.
            File.WriteAllLines(run.File("devices.txt"), new[] { @"enabled USB\VID_1C7A&PID_0604&REV_0200" });

            Assert.Equal(0, run.Start("1"));
            Assert.False(File.Exists(run.File("devices.log")));
        }
    }
}
