/*
 * Encodes strings by XOR-ing each character with a repeating key, with separate keys for general,
 * settings, header and data text. Each Encrypt/Decrypt pair calls the same XOREncode, because
 * XOR-ing twice with one key restores the input. The data variants add a Base64 layer over the
 * UTF-8 bytes. StatsToolDecryptData inspects an incoming string's shape to choose between
 * DecryptData, DecryptDataWithoutBase64, or returning it unchanged. The entropy and pattern
 * helpers are static and use no key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace DesktopNotes.Utils
{

    public class EncryptionManager : SystemManagerSingleton<EncryptionManager>
    {

        /// <summary>
        /// Each key field serves one method pair below, and changing a key leaves text produced
        /// with the old key undecodable by that pair.
        /// </summary>
        string encryptionKey = "<ENCRYPTION_KEY>";
        string header_encryptionKey = "<HEADER_ENCRYPTION_KEY>";
        string support_encryptionKey = "<SUPPORT_ENCRYPTION_KEY>";

        string filesystem_encryptionKey = "<FILESYSTEM_ENCRYPTION_KEY>";
        public override void Initialize()
        {
        }

        public void Test1()
        {

            string originalText = "user1";

            string encodedText = Encrypt(originalText);

            Decrypt(encodedText);
        }
        public void Test2()
        {
            string originalText = "Hello, XOR Encoding!";
            Console.WriteLine("Original Text: " + originalText);

            // 加密文本
            string encodedText = Encrypt(originalText);
            Console.WriteLine("Encoded Text: " + encodedText);

            // 解密文本
            string decodedText = Decrypt(encodedText);
            Console.WriteLine("Decoded Text: " + decodedText);
        }
        /// <summary>
        /// Character i is XOR-ed with key character i mod key length, so the output has the input's
        /// length. For example, a 3-character key repeats every 3 characters. If anything throws,
        /// such as a null input, the error is logged and the output built so far is returned.
        /// </summary>
        private string XOREncode(string input, string key)
        {
            StringBuilder output = new StringBuilder();
            try
            {
                for (int i = 0; i < input.Length; i++)
                {

                    // XOR of two chars yields an int that is cast back to char, so the output may
                    // contain control characters, including '\0'.
                    output.Append((char)(input[i] ^ key[i % key.Length]));
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error during encoding/decoding string length. Description: " + ex.Message);
            }
            return output.ToString();
        }

        public string Encrypt(string input)
        {
            return XOREncode(input, encryptionKey);
        }
        public string Decrypt(string input)
        {
            return XOREncode(input, encryptionKey);
        }

        public string EncryptSettings(string input)
        {
            return XOREncode(input, filesystem_encryptionKey);
        }

        public string DecryptSettings(string input)
        {
            return XOREncode(input, filesystem_encryptionKey);
        }

        public string EncryptHeader(string input)
        {
            return XOREncode(input, header_encryptionKey);
        }

        public string DecryptHeader(string input)
        {
            return XOREncode(input, header_encryptionKey);
        }

        /// <summary>
        /// The XOR result is turned into UTF-8 bytes before Base64, so DecryptData undoes the steps
        /// in reverse order: Base64 to UTF-8 text, then XOR.
        /// </summary>
        public string EncryptData(string input)
        {
            string pre_encrypt = XOREncode(input, support_encryptionKey);
            return ToBase64String(pre_encrypt);
        }

        /// <summary>
        /// Failures such as invalid Base64 are logged as a warning and returned as the literal
        /// "failed" instead of being thrown.
        /// </summary>
        public string DecryptData(string input)
        {
            try
            {
                string decrypt_xor = FromBase64String(input);
                return XOREncode(decrypt_xor, support_encryptionKey);
            }
            catch (Exception ex)
            {
                Log.Warning("Exception:" + ex.Message);
                return "failed";
            }
        }
        public string EncryptDataWithoutBase64(string input)
        {
            return XOREncode(input, support_encryptionKey);
        }

        /// <summary>
        /// Unlike EncryptDataWithoutBase64, this URL-decodes first. Text with no '%' or '+' passes
        /// through the decode unchanged.
        /// </summary>
        public string DecryptDataWithoutBase64(string input)
        {
            return XOREncode(HttpUtility.UrlDecode(input), support_encryptionKey);
        }
        private string ToBase64String(string inputString)
        {
            var bytes = Encoding.UTF8.GetBytes(inputString);
            return Convert.ToBase64String(bytes);
        }
        private string FromBase64String(string base64String)
        {
            var bytes = Convert.FromBase64String(base64String);
            return Encoding.UTF8.GetString(bytes);
        }

        // StatsTool decrypt system. If the string is not encrypted, will be directly return the passed string.
        public string StatsToolDecryptData(string input)
        {
            // Null becomes the text "NULL", while "null" and the empty string pass through, so the
            // two cases stay distinguishable in the output.
            if (input == null)
            {
                return "NULL";
            }

            if (input == "null" || input == "")
            {
                return input;
            }



            if (IsDigitsOnly(input))
            {
                return input;
            }

            try
            {
                // Order matters here. Any string containing '=' takes the Base64 path even if it
                // also looks URL-encoded. For example, "a=b" is not valid Base64, so DecryptData
                // answers "failed".
                if (IsBase64String(input))
                {
                    return DecryptData(input);
                }
                else
                {
                    if (IsXOREncoded(input))
                    {
                        return DecryptDataWithoutBase64(input);
                    }
                    else
                    {
                        return input;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("String parsing error raised: original string=" + input + " Decryption Error: " + ex.Message);
                return "error";
            }
        }

        // Base64 strings can only be those that contain equal signs. 
        public bool IsBase64String(string input)
        {
            // Only the presence of '=' is tested, so any text containing '=' returns true.
            // Padding-free Base64 such as "YWJj" returns false and falls through to the XOR
            // checks.
            if (string.IsNullOrEmpty(input))
                return false;
            if (input.Contains("=="))
                return true;
            if (input.Contains("="))
                return true;

            return false;
        }


        /// <summary>
        /// Counts occurrences per distinct character, so "aab" gives a:2 and b:1. A null text
        /// throws from the foreach.
        /// </summary>
        public static Dictionary<char, int> CalculateCharacterFrequency(string text)
        {
            var frequency = new Dictionary<char, int>();

            // 遍历输入字符串的每个字符
            foreach (char c in text)
            {
                if (frequency.ContainsKey(c))
                {
                    frequency[c]++;
                }
                else
                {
                    frequency[c] = 1;
                }
            }

            return frequency;
        }

        /// <summary>
        /// 檢查給定的字串是否只包含數字字符
        /// </summary>
        /// <param name="input">要檢查的字串</param>
        /// <returns>如果字串只包含數字字符，返回 true，否則返回 false</returns>
        public bool IsDigitsOnly(string input)
        {
            // 檢查字符串是否只包含數字
            Regex regex = new Regex(@"^\d+$");
            // \d matches any Unicode decimal digit, not just 0-9, and "+" rejects the empty
            // string. A null input throws from IsMatch.
            return regex.IsMatch(input);
        }

        /// <summary>
        /// Returns true on the first marker found, checked in this order: URL-decoding changes the
        /// text, a backslash before one of the listed letters, a NUL character, any backslash or
        /// "$F", or a %XX escape.
        /// </summary>
        public bool IsXOREncoded(string text)
        {
            if (IsUrlEncodedString(text))
                return true;

            // 檢查控制字符
            if (Regex.Matches(text, @"\\[bBdDvwWsSur]").Count > 0)
                return true;
            // The verbatim string passes backslash-zero to the regex engine, which reads it as the
            // NUL character.
            if (Regex.Matches(text, @"\0").Count > 0)
                return true;

            if (text.Contains("\\") || text.Contains("$F"))
                return true;

            if (ContainsUrlEncodedSymbols(text))
                return true;

            return false;
        }

        /// <summary>
        /// UrlDecode also turns '+' into a space, so any string with a plus sign counts as
        /// URL-encoded here.
        /// </summary>
        private bool IsUrlEncodedString(string str)
        {
            // 尝试解码字符串
            string decodedStr = HttpUtility.UrlDecode(str);

            // 如果解码后的字符串与原始字符串不同，说明原始字符串是URL编码的
            return str != decodedStr;
        }

        private bool ContainsUrlEncodedSymbols(string input)
        {
            // 定义匹配百分号编码的正则表达式
            string pattern = @"%[0-9a-fA-F]{2}";

            // 检查字符串中是否包含百分号编码
            return Regex.IsMatch(input, pattern);
        }


        /// <summary>
        /// Computes Shannon entropy in bits per character, the negative sum of p·log2 p over the
        /// distinct characters. "aabb" gives 1 bit, and ten distinct characters each appearing once
        /// give about 3.32. Empty text gives 0 because the loop never runs.
        /// </summary>
        public static double CalculateEntropy(string text)
        {
            var charCounts = CalculateCharacterFrequency(text);

            double entropy = 0;

            // 计算信息熵
            foreach (var keyPair in charCounts)
            {
                double probability = (double)keyPair.Value / text.Length;
                entropy -= probability * Math.Log(probability, 2);
            }

            return entropy;
        }

        public static bool IsXOREncodedByEntropy(string text)
        {
            // Entropy cannot exceed log2 of the number of distinct characters, so passing 4 needs
            // more than 16 distinct characters.
            if (CalculateEntropy(text) > 4)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Looks for a substring of patternLength that appears again after its own end, without
        /// overlap. For "abab" with length 2, "ab" recurs, so the result is true. If patternLength
        /// is longer than the text, the result is false; a length of 0 returns true for any text.
        /// </summary>
        public static bool HasRepeatingPattern(string text, int patternLength)
        {
            for (int i = 0; i <= text.Length - patternLength; i++)
            {
                string pattern = text.Substring(i, patternLength);
                if (text.Substring(i + patternLength).Contains(pattern))
                {
                    return true;
                }
            }
            return false;
        }


    }
}
