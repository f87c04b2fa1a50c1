using System.Text;
using Aquarel_plus;
using Xunit;

namespace Analyseur.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void Crc32GivesTheCheckValue()
        {
            Utils.InitCRC32();
            byte[] data = Encoding.ASCII.GetBytes("123456789");
            Assert.Equal(0xCBF43926u, Utils.INDEP_LIBx_CalculCRC32_2(data, (ushort)data.Length, 0));
        }
    }
}
