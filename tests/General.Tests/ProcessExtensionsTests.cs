using System.Diagnostics;
using General;
using Xunit;

namespace General.Tests
{
    public class ProcessExtensionsTests
    {
        [Fact]
        public void GetChildProcesses_OfAProcessNeverStarted_IsEmpty()
        {
            // MivaNix asks this after a setup that failed to start (UAC declined).
            Assert.Empty(new Process().GetChildProcesses());
        }
    }
}
