using Xunit;

namespace Program.Tests.Utils
{
    public class UtilTests
    {
        [Fact]
        public void AppendUintIsBigEndian()
        {
            var buf = new byte[4];
            int offset = 0;
            global::Utils.Util.AppendUint(buf, 0x01020304, ref offset);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, buf);
            Assert.Equal(0x01020304u, global::Utils.Util.Uint32FromBytes(buf, 0));
        }
    }
}
