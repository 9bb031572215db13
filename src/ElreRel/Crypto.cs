/*
 * Packs and unpacks payloads in two layers. EncryptObject shuffles the standard Base64 alphabet
 * into a random per-call key, Base64-encodes the data with that alphabet and DES-encrypts the key
 * itself, then returns both as JSON fields code and data. DecryptObject reverses this: it
 * DES-decrypts code to get the alphabet back and decodes data with it. The DES helpers turn the
 * UTF-8 bytes of the key and IV strings into the DES key and vector, and log and return null if
 * anything throws.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ElreRel
{
    public class Crypto
    {
        private const string B64_STANDARD_ALPHABET = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

        /// <summary>
        /// Returns a random permutation of the 64 standard alphabet characters by swapping each
        /// position i with a random position j in [i, 64). Each character appears exactly once in
        /// the result.
        /// </summary>
        public static string RamKey()
        {
            char[] charArr = B64_STANDARD_ALPHABET.ToCharArray();
            int n = charArr.Length;
            using (var rng = RandomNumberGenerator.Create())
            {
                for (var i = 0; i < n; i++)
                {
                    // At i = 63 the range holds only 63, so the last swap leaves the array
                    // unchanged.
                    var j = NextSecure(rng, i, n);
                    var temp = charArr[i];
                    charArr[i] = charArr[j];
                    charArr[j] = temp;
                }
            }

            return String.Join("", charArr);
        }

        /// <summary>
        /// Reads 4 random bytes as a uint and reduces it into [minValue, maxValue), so maxValue is
        /// exclusive. For example, min 10, max 64 and value 1000 give 1000 % 54 = 28, which returns
        /// 38. If maxValue equals minValue, the modulo divides by zero.
        /// </summary>
        private static int NextSecure(RandomNumberGenerator rng, int minValue, int maxValue)
        {
            byte[] buffer = new byte[4];
            rng.GetBytes(buffer);
            uint value = BitConverter.ToUInt32(buffer, 0);
            return minValue + (int)(value % (uint)(maxValue - minValue));
        }

        /// <summary>
        /// DES加密操作
        /// </summary>
        /// <param name="data">待加密数据</param>
        /// <param name="desrgbKey">密钥, 长度必须是8个byte</param>
        /// <param name="desrgbIV">向量, 长度必须是8个byte</param>
        public static string DESEncrypt(string data, string desrgbKey, string desrgbIV)
        {
            try
            {
                byte[] byteData = Encoding.UTF8.GetBytes(data);
                // The key and IV must each encode to 8 UTF-8 bytes. Otherwise creating the
                // encryptor throws, and the catch returns null.
                byte[] byteKey = Encoding.UTF8.GetBytes(desrgbKey);
                byte[] byteIV = Encoding.UTF8.GetBytes(desrgbIV);

                // Mode and padding are left at the provider's defaults, which in .NET are CBC and
                // PKCS7, the same values DESDecrypt sets explicitly.
                DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
                MemoryStream ms = new MemoryStream();
                CryptoStream cst = new CryptoStream(ms, cryptoProvider.CreateEncryptor(byteKey, byteIV),
                    CryptoStreamMode.Write);

                cst.Write(byteData, 0, byteData.Length);
                // FlushFinalBlock writes the padded last block into ms. Without it, ToArray would
                // miss the final block.
                cst.FlushFinalBlock();
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        /// <summary>
        /// DES解密操作
        /// </summary>
        /// <param name="data">待解密数据</param>
        /// <param name="desrgbKey">密钥, 长度必须是8个byte</param>
        /// <param name="desrgbIV">向量, 长度必须是8个byte</param>
        public static string DESDecrypt(string data, string desrgbKey, string desrgbIV)
        {
            try
            {
                // Input that is not valid Base64 throws here and ends in the null return.
                byte[] byteData = Convert.FromBase64String(data);
                
                byte[] byteKey = Encoding.UTF8.GetBytes(desrgbKey);
                byte[] byteIV = Encoding.UTF8.GetBytes(desrgbIV);
                
                DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
                cryptoProvider.Mode = CipherMode.CBC;
                cryptoProvider.Padding = PaddingMode.PKCS7;
                MemoryStream ms = new MemoryStream();
                CryptoStream cst = new CryptoStream(ms, cryptoProvider.CreateDecryptor(byteKey, byteIV),
                    CryptoStreamMode.Write);

                cst.Write(byteData, 0, byteData.Length);
                // A wrong key, wrong IV or bad padding makes this step throw, so the method logs
                // the exception and returns null.
                cst.FlushFinalBlock();
                byte[] buffer = ms.ToArray();
                var temp = Encoding.UTF8.GetString(buffer);
                return temp;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        /// <summary>
        /// Rewrites data from the custom alphabet into the standard one through StrTrans, then
        /// decodes it as ordinary Base64 into a UTF-8 string.
        /// </summary>
        public static string CustomBase64Decode(string data, string alphabet)
        {
            StrTrans trans = new StrTrans(alphabet, B64_STANDARD_ALPHABET);
            // The alphabet parameter is reused to hold the translated text.
            alphabet = trans.Translate(data);
            byte[] buff = Convert.FromBase64String(alphabet);
            return Encoding.UTF8.GetString(buff);
        }

        /// <summary>
        /// The mirror of CustomBase64Decode: encodes with the standard alphabet first, then
        /// translates the result into the custom one.
        /// </summary>
        public static string CustomBase64Encode(string data, string alphabet)
        {
            StrTrans trans = new StrTrans(B64_STANDARD_ALPHABET, alphabet);
            alphabet = Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
            return trans.Translate(alphabet);
        }

        public static JObject DecryptObject(string code, string data, string desrgbKey, string desrgbIV)
        {
            // A null from DESDecrypt makes the Replace call throw, so callers must handle
            // exceptions; InitSdk.Login does.
            string key = DESDecrypt(code, desrgbKey, desrgbIV);
            key = key.Replace("=", "");
            var newData = JsonConvert.DeserializeObject<JObject>(Crypto.CustomBase64Decode(data, key));
            return newData;
        }

        public static string EncryptObject(string data, string desrgbKey, string desrgbIV)
        {
            // A new key is drawn on every call, so the same data gives different output each time.
            string key = Crypto.RamKey();
            string inputString = Crypto.CustomBase64Encode(data, key);
            string tmp = Crypto.DESEncrypt(key, desrgbKey, desrgbIV);

            // If DESEncrypt fails, code is serialized as null while data is still filled.
            return JsonConvert.SerializeObject(new encryptData() {code = tmp, data = inputString});
        }
    }
}
