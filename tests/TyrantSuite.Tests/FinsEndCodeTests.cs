/*
 * Tests FinsEndCode.Describe on one listed and one unlisted code, and checks that
 * FinsProtocolException exposes its end code and the table text for it.
 */
using TyrantSDK.Fins;
using Xunit;

namespace TyrantSuite.Tests
{
    public class FinsEndCodeTests
    {
        [Theory]
        [InlineData(0x2203, "PLC in PROGRAM mode")]
        [InlineData(0x1234, "Unknown end code 0x1234")]
        public void DescribeGivesTheListedOrTheUnknownText(int code, string text)
        {
            // InlineData passes the hex literals as int, so the cast to ushort matches what
            // Describe takes.
            Assert.Equal(text, FinsEndCode.Describe((ushort)code));
        }

        [Fact]
        public void ExceptionCarriesTheEndCodeAndItsDescription()
        {
            var ex = new FinsProtocolException(0x1103);

            Assert.Equal(0x1103, ex.EndCode);
            Assert.Equal("Address range error", ex.Message);
        }
    }
}
