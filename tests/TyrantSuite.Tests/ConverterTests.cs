using TyrantSuite.Convers;
using Xunit;

namespace TyrantSuite.Tests
{
    /// <summary>
    /// The multi converter tool: format 0 is ASCII text, 1 hex, 2 binary, 9 Base64.
    /// </summary>
    public class ConverterTests
    {
        private readonly converter c = new converter();

        [Theory]
        [InlineData(1, "48 69 21")]
        [InlineData(2, "01001000 01101001 00100001")]
        public void TextConvertsToTheFormatAndBack(int format, string encoded)
        {
            Assert.Equal(encoded, c.Convert("Hi!", 0, format));
            Assert.Equal("Hi!", c.Convert(encoded, format, 0));
        }

        [Fact]
        public void Base64RoundTripsUtf8Text()
        {
            string encoded = c.Convert("Tyrant Suite ü", 0, 9);

            Assert.Equal("Tyrant Suite ü", c.Convert(encoded, 9, 0));
        }

        [Theory]
        [InlineData("4G")]
        [InlineData("486")]
        public void BadHexGivesAnEmptyString(string hex)
        {
            Assert.Equal(string.Empty, c.Convert(hex, 1, 0));
        }
    }
}
