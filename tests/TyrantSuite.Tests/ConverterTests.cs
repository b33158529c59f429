/*
 * Checks the converter through Convert, which takes input text, a source format index and a target
 * format index; most tests encode a sample and decode it back to the original.
 */
using TyrantSuite.Convers;
using Xunit;

namespace TyrantSuite.Tests
{
    /// <summary>
    /// The multi converter tool: format 0 is ASCII text, 1 hex, 2 binary, 3 decimal, 4 octal,
    /// 5 Roman numerals, 6 ROT13, 7 Caesar (shift 3), 8 Vigenère (key "key"), 9 Base64, then
    /// the digests MD5, SHA-1 and SHA-256.
    /// </summary>
    public class ConverterTests
    {
        /// <summary>
        /// xUnit builds a new test class instance per test, so no converter state is shared between
        /// cases.
        /// </summary>
        private readonly converter c = new converter();

        /// <summary>
        /// "Hi!" is bytes 72, 105 and 33, so the number formats write each character's value and
        /// separate them with spaces; the ciphers leave "!" unchanged.
        /// </summary>
        [Theory]
        [InlineData(1, "48 69 21")]
        [InlineData(2, "01001000 01101001 00100001")]
        [InlineData(3, "72 105 33")]
        [InlineData(4, "110 151 41")]
        [InlineData(5, "LXXII CV XXXIII")]
        [InlineData(6, "Uv!")]
        [InlineData(7, "Kl!")]
        [InlineData(8, "Rm!")]
        public void TextConvertsToTheFormatAndBack(int format, string encoded)
        {
            Assert.Equal(encoded, c.Convert("Hi!", 0, format));
            Assert.Equal("Hi!", c.Convert(encoded, format, 0));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(9)]
        public void HexAndBase64RoundTripUtf8Text(int format)
        {
            // The ü and € characters are not ASCII, so this round trip must carry them through
            // both formats intact.
            string encoded = c.Convert("Tyrant Suite ü €", 0, format);

            Assert.Equal("Tyrant Suite ü €", c.Convert(encoded, format, 0));
        }

        [Theory]
        [InlineData(10, "5360706c803a759e3a9f2ca54a651950")]
        [InlineData(11, "c0a0ad26a634840c67a210fefdda76577b03a111")]
        [InlineData(12, "ca51ce1fb15acc6d69b8a5700256172fcc507e02073e6f19592e341bd6508ab8")]
        public void DigestsAreLowerCaseHex(int format, string digest)
        {
            Assert.Equal(digest, c.Convert("Hi!", 0, format));
        }

        [Theory]
        [InlineData("4G")]
        [InlineData("486")]
        public void BadHexGivesAnEmptyString(string hex)
        {
            // "4G" holds a non-hex digit and "486" has an odd digit count; both give an empty
            // string rather than an exception.
            Assert.Equal(string.Empty, c.Convert(hex, 1, 0));
        }
    }
}
