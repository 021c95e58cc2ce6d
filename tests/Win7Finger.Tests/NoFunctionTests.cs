/*
 * With no argument or argument 2, the program still exits with 0 and writes nothing to the event
 * log.
 */
using Xunit;

namespace Win7Finger.Tests
{
    public class NoFunctionTests
    {
        [Theory]
        [InlineData("")]
        [InlineData("2")]
        public void DoesNothing(string args)
        {
            Win7FingerRun run = new Win7FingerRun();

            Assert.Equal(0, run.Start(args));
            Assert.Empty(run.OutLog());
        }
    }
}
