/*
 * Converts text between encodings, ciphers and digests by routing every conversion through plain
 * text. Convert first calls ToAscii to decode the input by its source format code, then FromAscii
 * to encode the result into the destination format code. Codes 0–9 name the same format in both
 * directions, and 10–12 (hashes) exist only as destinations. Numeric encoders separate values with
 * spaces, and the matching decoders split on spaces and line breaks, so output from one side can
 * be fed back to the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TyrantSuite.Convers
{
    public class converter
    {
        /// <summary>
        /// Converte da qualsiasi formato a qualsiasi formato
        /// </summary>
        public string Convert(string input, int sourceFormat, int destFormat, 
            int caesarShift = 3, string vigenereKey = "key")
        {
            // An empty result from ToAscii, for example after a parse failure, also makes
            // FromAscii return empty.
            if (string.IsNullOrEmpty(input)) return string.Empty;

            // Converti prima in ASCII
            string ascii = ToAscii(input, sourceFormat, caesarShift, vigenereKey);
            
            // Poi da ASCII al formato destinazione
            return FromAscii(ascii, destFormat, caesarShift, vigenereKey);
        }
        public string ToAscii(string input, int sourceFormat, int caesarShift = 3, string vigenereKey = "key")
        {
            if (string.IsNullOrEmpty(input)) return string.Empty;

            // Any exception from a decoder, such as a bad hex digit or invalid Base64, is
            // swallowed here and becomes an empty string; FromAscii has no such guard.
            try
            {
                // Unknown codes leave the input unchanged, and so does code 0.
                return sourceFormat switch
                {
                    0 => input, // ASCII
                    1 => FromHex(input),
                    2 => FromBinary(input),
                    3 => FromDecimal(input),
                    4 => FromOctal(input),
                    5 => FromRomanNumerals(input),
                    6 => getRot13(input), // ROT13 è bidirezionale
                    7 => FromCaesar(input, caesarShift),
                    8 => FromVigenere(input, vigenereKey),
                    9 => FromBase64(input),
                    _ => input
                };
            }
            catch
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Codes 1–5 are called with space=true so each value stays a separate token that the From*
        /// parsers can split on.
        /// </summary>
        public string FromAscii(string ascii, int destFormat, int caesarShift = 3, string vigenereKey = "key")
        {
            if (string.IsNullOrEmpty(ascii)) return string.Empty;

            // Mappa gli indici dell'enumerazione ai metodi di conversione
            return destFormat switch
            {
                0 => getAsci(ascii),
                1 => getHex(ascii, true),
                2 => getBinary(ascii, true),
                3 => getDecimal(ascii, true),
                4 => getOctal(ascii, true),
                5 => getRomanNumerals(ascii, true),
                6 => getRot13(ascii),
                7 => getCaesarCipher(ascii, caesarShift),
                8 => getVigenereCipher(ascii, vigenereKey),
                9 => getBase64(ascii),
                10 => getMD5(ascii, false), // MD5 non reversibile
                11 => getSHA1(ascii), // SHA1 non reversibile
                12 => getSHA256(ascii), // SHA256 non reversibile
                _ => ascii
            };
        }
        public string getAsci(string ascii)
        {
            return ascii;
        }
        public string getHex(string ascii, bool space = false)
        {
            var result = new StringBuilder();
            // One upper-case hex value per UTF-8 byte, e.g. "Hi" → "48 69" and "€" → "E2 82 AC",
            // so every value has two digits and FromHex can read it back.
            foreach (byte c in Encoding.UTF8.GetBytes(ascii))
            {
                // The X2 format gives two uppercase digits per byte, which keeps the stream in
                // fixed pairs for FromHex.
                result.Append($"{c:X2}");
                if (space)
                { result.Append(' '); }
            }
            // TrimEnd drops the separator left after the last value, so "Hi" ends as "48 69"
            // rather than "48 69 ".
            return result.ToString().TrimEnd();
        }
        /// <summary>
        /// Works per UTF-16 char rather than per UTF-8 byte like getHex: 'A' gives "01000001".
        /// PadLeft only sets a minimum, so chars above 255 produce groups longer than 8 digits,
        /// which FromBinary still reads because it splits on whitespace.
        /// </summary>
        public string getBinary(string ascii, bool space = false)
        {
            var result = new StringBuilder();
            foreach (char c in ascii)
            {
                result.Append(System.Convert.ToString((int)c, 2).PadLeft(8, '0'));
                if (space)
                { result.Append(' '); }
            }
            return result.ToString().TrimEnd();
        }
        /// <summary>
        /// Each char becomes its code number, so "Hi" gives "72 105"; values have no fixed width
        /// and need the spaces to be read back.
        /// </summary>
        public string getDecimal(string ascii, bool space = false)
        {
            var result = new StringBuilder();
            foreach (char c in ascii)
            {
                result.Append((int)c);
                if (space)
                { result.Append(' '); }
            }
            return result.ToString().TrimEnd();
        }
        /// <summary>
        /// Example: 'H' (72) becomes "110" in base 8.
        /// </summary>
        public string getOctal(string ascii, bool space = false)
        {
            var result = new StringBuilder();
            foreach (char c in ascii)
            {
                result.Append(System.Convert.ToString((int)c, 8));
                if (space)
                { result.Append(' '); }
            }
            return result.ToString().TrimEnd();
        }
        /// <summary>
        /// Each char code is written as a numeral, so 'A' (65) becomes "LXV". Codes outside 1–3999,
        /// including char 0, become "?", which FromRomanNumerals later drops.
        /// </summary>
        public string getRomanNumerals(string ascii, bool space = false)
        {
            var result = new StringBuilder();
            foreach (char c in ascii)
            {
                result.Append(IntToRoman(c));
                if (space)
                { result.Append(' '); }
            }
            return result.ToString().TrimEnd();
        }
        public string getRot13(string ascii)
        {
            var result = new StringBuilder();
            foreach (char c in ascii)
            {
                result.Append(Rot13Char(c));
            }
            return result.ToString();
        }
        public string getCaesarCipher(string ascii, int shift)
        {
            var result = new StringBuilder();
            foreach (char c in ascii)
            {
                result.Append(CaesarChar(c, shift));
            }
            return result.ToString();
        }
        /// <summary>
        /// Only letters consume a key character, so spaces and punctuation do not advance the key
        /// position. With key "key" the shifts cycle 10, 4, 24, so "hi" becomes "rm".
        /// </summary>
        public string getVigenereCipher(string ascii, string key)
        {
            if (string.IsNullOrEmpty(key)) key = "key";
            var result = new StringBuilder();
            int keyIndex = 0;
            foreach (char c in ascii)
            {
                if (char.IsLetter(c))
                {
                    char k = char.ToUpper(key[keyIndex % key.Length]);
                    int shift = k - 'A';
                    // A single subtraction of 26 is enough to wrap because the shift from an A–Z
                    // key letter is at most 25.
                    char encrypted = (char)(c + shift);
                    if (char.IsUpper(c) && encrypted > 'Z') encrypted = (char)(encrypted - 26);
                    if (char.IsLower(c) && encrypted > 'z') encrypted = (char)(encrypted - 26);
                    result.Append(encrypted);
                    keyIndex++;
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }
        public string getBase64(string ascii)
        {
            return System.Convert.ToBase64String(Encoding.UTF8.GetBytes(ascii));
        }
        /// <summary>
        /// Returns 32 lowercase hex characters; the space flag does not affect the output.
        /// </summary>
        public string getMD5(string ascii, bool space = false)
        {
            using var md5 = System.Security.Cryptography.MD5.Create();
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(ascii));
            return System.Convert.ToHexString(hash).ToLower();
        }
        public string getSHA1(string ascii)
        {
            using var sha1 = System.Security.Cryptography.SHA1.Create();
            byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(ascii));
            return System.Convert.ToHexString(hash).ToLower();
        }
        public string getSHA256(string ascii)
        {
            using var sha256 = System.Security.Cryptography.SHA256.Create();
            byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(ascii));
            return System.Convert.ToHexString(hash).ToLower();
        }
        public string FromHex(string hex)
        {
            hex = hex.Replace(" ", "").Replace("\n", "").Replace("\r", "");
            // An odd digit count cannot form whole bytes, so the whole input is rejected as empty.
            if (hex.Length % 2 != 0) return string.Empty;
            
            // The bytes are read as UTF-8, matching getHex.
            var result = new List<byte>();
            for (int i = 0; i < hex.Length; i += 2)
            {
                result.Add(System.Convert.ToByte(hex.Substring(i, 2), 16));
            }
            return Encoding.UTF8.GetString(result.ToArray());
        }
        public string FromBinary(string binary)
        {
            // Splitting with RemoveEmptyEntries tolerates repeated spaces and CRLF line ends
            // between values.
            string[] bytes = binary.Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            var result = new StringBuilder();
            foreach (string b in bytes)
            {
                result.Append((char)System.Convert.ToInt32(b, 2));
            }
            return result.ToString();
        }
        public string FromDecimal(string dec)
        {
            string[] nums = dec.Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            var result = new StringBuilder();
            foreach (string n in nums)
            {
                // int.Parse throws on a non-numeric token, which ToAscii turns into an empty
                // result.
                result.Append((char)int.Parse(n));
            }
            return result.ToString();
        }
        public string FromOctal(string octal)
        {
            string[] nums = octal.Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            var result = new StringBuilder();
            foreach (string n in nums)
            {
                result.Append((char)System.Convert.ToInt32(n, 8));
            }
            return result.ToString();
        }
        public string FromBase64(string base64)
        {
            // Trim removes surrounding whitespace only; inner whitespace or bad padding still
            // reaches FromBase64String.
            byte[] data = System.Convert.FromBase64String(base64.Trim());
            return Encoding.UTF8.GetString(data);
        }
        public string FromRomanNumerals(string roman)
        {
            string[] nums = roman.Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            var result = new StringBuilder();
            foreach (string r in nums)
            {
                int val = RomanToInt(r);
                // Tokens that RomanToInt rejects (returns 0), such as "?", are skipped, so the
                // output can be shorter than the number of tokens.
                if (val > 0) result.Append((char)val);
            }
            return result.ToString();
        }
        public string FromCaesar(string input, int shift)
        {
            // Decoding encodes with the complementary shift: shift 3 gives 23, which is the same
            // as moving back 3. A shift of 0 gives 26, which CaesarChar reduces back to 0.
            return getCaesarCipher(input, 26 - (shift % 26));
        }
        /// <summary>
        /// Mirrors getVigenereCipher: same key default and the same rule that only letters advance
        /// keyIndex, so the same key undoes the cipher.
        /// </summary>
        public string FromVigenere(string input, string key)
        {
            if (string.IsNullOrEmpty(key)) key = "key";
            var result = new StringBuilder();
            int keyIndex = 0;
            foreach (char c in input)
            {
                if (char.IsLetter(c))
                {
                    char k = char.ToUpper(key[keyIndex % key.Length]);
                    int shift = k - 'A';
                    char decrypted = (char)(c - shift);
                    // Adding 26 once undoes the wrap that the encoder applied when the sum went
                    // past 'Z' or 'z'.
                    if (char.IsUpper(c) && decrypted < 'A') decrypted = (char)(decrypted + 26);
                    if (char.IsLower(c) && decrypted < 'a') decrypted = (char)(decrypted + 26);
                    result.Append(decrypted);
                    keyIndex++;
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }
        #region Helper Methods

        private char Rot13Char(char c)
        {
            if (!char.IsLetter(c)) return c;
            char baseChar = char.IsUpper(c) ? 'A' : 'a';
            // Adding 13 twice is a full turn of 26, so the same function both encodes and decodes:
            // 'n' gives (13+13)%26 = 0, 'a'.
            return (char)((c - baseChar + 13) % 26 + baseChar);
        }

        private char CaesarChar(char c, int shift)
        {
            if (!char.IsLetter(c)) return c;
            char baseChar = char.IsUpper(c) ? 'A' : 'a';
            // The extra +26 keeps the sum non-negative for negative shifts before the modulo. For
            // 'y' with shift 3: 24+3+26 = 53, and 53%26 = 1 gives 'b'.
            return (char)((c - baseChar + (shift % 26) + 26) % 26 + baseChar);
        }

        private string IntToRoman(int value)
        {
            // Standard Roman numerals only cover 1–3999, which is the range this check allows.
            if (value < 1 || value > 3999) return "?";
            
            int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
            
            var result = new StringBuilder();
            // Greedy subtraction from largest to smallest, with subtractive pairs like CM and IV
            // listed as their own values, gives canonical numerals; 1994 becomes M, CM, XC, IV.
            for (int i = 0; i < values.Length; i++)
            {
                while (value >= values[i])
                {
                    result.Append(numerals[i]);
                    value -= values[i];
                }
            }
            return result.ToString();
        }

        private int RomanToInt(string s)
        {
            var dict = new Dictionary<char, int>
            {
                {'I', 1}, {'V', 5}, {'X', 10}, {'L', 50}, {'C', 100}, {'D', 500}, {'M', 1000}
            };
            
            int sum = 0;
            for (int i = 0; i < s.Length; i++)
            {
                // Any character that is not a Roman digit invalidates the whole token, and the 0
                // result tells the caller to skip it.
                if (!dict.TryGetValue(char.ToUpper(s[i]), out int val)) return 0;
                
                int next = (i + 1 < s.Length && dict.TryGetValue(char.ToUpper(s[i + 1]), out int n)) ? n : 0;
                sum += val < next ? -val : val;
            }
            return sum;
        }

        #endregion
    }
}
