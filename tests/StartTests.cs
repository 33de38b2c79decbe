using Xunit;

namespace Xsa.Tests
{
    public class StartTests
    {
        [Fact]
        public void ProgramEndsAtEndOfInput()
        {
            Assert.Equal(0, Xsa.Host.Program.Main(new string[0]));
        }
    }
}
