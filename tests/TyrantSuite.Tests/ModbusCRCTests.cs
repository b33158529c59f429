/*
 * Tests getCRC on a worked example in both byte orders and on malformed input, and checks that
 * Append and IsValid agree.
 */
using TyrantSuite.Class;
using Xunit;

namespace TyrantSuite.Tests
{
    /// <summary>
    /// The Modbus RTU CRC tool and the frames the RTU server checks and answers.
    /// </summary>
    public class ModbusCRCTests
    {
        [Theory]
        [InlineData(false, "DD 98")]
        [InlineData(true, "98 DD")]
        public void GetCRCGivesTheWorkedExample(bool inverted, string crc)
        {
            Assert.Equal(crc, modbusCRC.getCRC("04 01 00 0A 00 0D", inverted));
        }

        [Theory]
        [InlineData("")]
        [InlineData("04 01 0")]
        [InlineData("04 ZZ")]
        public void GetCRCGivesAnEmptyStringForTextThatIsNotHexBytes(string text)
        {
            Assert.Equal(string.Empty, modbusCRC.getCRC(text, false));
        }

        [Fact]
        public void AppendedFramePassesIsValidAndFailsOnceChanged()
        {
            byte[] frame = modbusCRC.Append(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A });

            // Six data bytes plus two CRC bytes.
            Assert.Equal(8, frame.Length);
            Assert.True(modbusCRC.IsValid(frame));

            // Flipping one bit of a data byte changes the CRC computed over it, so the stored CRC
            // no longer matches.
            frame[3] ^= 0x01;
            Assert.False(modbusCRC.IsValid(frame));
        }

        [Fact]
        public void IsValidIsFalseForAFrameTooShort()
        {
            Assert.False(modbusCRC.IsValid(new byte[] { 0xFF, 0xFF }));
        }
    }
}
