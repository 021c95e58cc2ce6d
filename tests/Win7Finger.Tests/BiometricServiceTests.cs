/*
 * Runs the program with argument 3 in a temporary folder whose services.txt lists the machine's
 * services. The first test checks that a stopped WbioSrvc is started and every other line is kept.
 * The theory checks that the file is left as it was when WbioSrvc is missing or already running.
 */
using System.IO;
using Xunit;

namespace Win7Finger.Tests
{
    public class BiometricServiceTests
    {
        [Fact]
        public void StartsTheStoppedService()
        {
            Win7FingerRun run = new Win7FingerRun();
            File.WriteAllLines(run.File("services.txt"), new[] { "Spooler Running", "WbioSrvc Stopped", "WSearch Stopped" });

            Assert.Equal(0, run.Start("3"));
            Assert.Equal(new[] { "Spooler Running", "WbioSrvc Running", "WSearch Stopped" }, File.ReadAllLines(run.File("services.txt")));
        }

        /// <summary>
        /// One case lacks WbioSrvc entirely, the other has it Running, so neither should lead to a
        /// write.
        /// </summary>
        [Theory]
        [InlineData("Spooler Running\nWSearch Stopped\n")]
        [InlineData("Spooler Stopped\nWbioSrvc Running\n")]
        public void LeavesTheServicesAsTheyAre(string services)
        {
            Win7FingerRun run = new Win7FingerRun();
            File.WriteAllText(run.File("services.txt"), services);

            Assert.Equal(0, run.Start("3"));
            // ReadAllText compares the raw text, trailing newline included, so the file must come
            // back exactly as written.
            Assert.Equal(services, File.ReadAllText(run.File("services.txt")));
        }
    }
}
