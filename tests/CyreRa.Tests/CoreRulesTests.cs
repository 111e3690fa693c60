using System.IO;
using System.Text;
using CyreRa.common;
using Xunit;

namespace CyreRa.Tests
{
    public class CoreRulesTests
    {
        private readonly CmonUtils cmonUtils = new CmonUtils(new CmonConfig(), "CoreRulesTests");

        [Fact]
        public void TestIsOverWhenItsRunningTestsFileIsMissing()
        {
            string dir = new CmonConfig().getCmonWorkPath() + "logs" + Path.DirectorySeparatorChar + "running_tests";
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "4711"), "");
            File.WriteAllText(Path.Combine(dir, "4712_3"), "");
            try
            {
                Assert.Equal(0, cmonUtils.isTestOver("4711", 0));
                Assert.Equal(0, cmonUtils.isTestOver("4712", 3));
                Assert.Equal(1, cmonUtils.isTestOver("4712", 4));
                Assert.Equal(1, cmonUtils.isTestOver("4713", 0));
            }
            finally
            {
                File.Delete(Path.Combine(dir, "4711"));
                File.Delete(Path.Combine(dir, "4712_3"));
            }
        }

        [Fact]
        public void DecodeArgumentReportsAnEmptyMandatoryValue()
        {
            var err = new StringBuilder();
            Assert.Equal("", cmonUtils.decodeArgument("MON_PGM_NAME", "", true, err));
            Assert.Contains("MON_PGM_NAME", err.ToString());

            var noErr = new StringBuilder();
            Assert.Equal("a b/c", cmonUtils.decodeArgument("MON_PGM_ARGS", "a+b%2Fc", true, noErr));
            Assert.Equal("", cmonUtils.decodeArgument("MON_OPT", "", false, noErr));
            Assert.Equal(0, noErr.Length);
        }

        [Fact]
        public void CommandTokensKeepQuotedPartsTogether()
        {
            Assert.Equal(new[] { "-s", "Task Scheduler", "-i", "1000" },
                CmonUtils.getCommandTokensList("-s \"Task Scheduler\"  -i 1000"));
            Assert.Equal(new[] { "-Dname", "demo x", "-Dport" },
                CmonUtils.getCommandTokensList("-Dname='demo x' -Dport", " ="));
        }

        [Fact]
        public void ByteBufferGivesTheBytesWrittenSinceClear()
        {
            var bb = new NIOByteBuffer(16);
            byte[] data = Encoding.ASCII.GetBytes("xxhello");
            bb.put(data, 2, 5);
            Assert.Equal(5, bb.position());
            Assert.Equal("hello", Encoding.ASCII.GetString(bb.getBuffer()));
            bb.flip();
            Assert.Equal(0, bb.position());
            Assert.Equal(5, bb.limit());
            Assert.Equal("hello", Encoding.ASCII.GetString(bb.getBuffer()));
            Assert.Same(bb, bb.clear());
            Assert.Empty(bb.getBuffer());
            Assert.Equal(16, bb.remaining());
        }
    }
}
