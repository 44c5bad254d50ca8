using System.Windows.Forms;
using Xunit;

namespace EVMEMEX.ModulyModbus.Konfigurator.Tests
{
    public class StartTests
    {
        [Fact]
        public void BuildTestSanity()
        {
            Assert.NotNull(typeof(Konfigurator));
        }
    }
}
