/*
 * Wraps the cryptographic primitives the services build on: PBKDF2 key derivation, AES-CBC string
 * encryption, RSA key generation and PKCS#1 encryption via BouncyCastle, and SHA-256 hashing.
 * Keys, salts, IVs and RSA data pass between methods as hex strings, while AES ciphertext is
 * Base64. The AES methods share one RijndaelManaged instance, clear it before and after each use,
 * and return an empty string instead of throwing when anything fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using Xamarin.Essentials;

using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Utilities;

using WelsaZa.Models;
using System.Threading.Tasks;
using WelsaZa.Models.JsonObjects;
using WelsaZa.Helpers;

namespace WelsaZa.Services
{
    /// <summary>
    /// Holds a generated key pair as hex strings in the layout GenerateRSAKeys produces and
    /// DecryptRSA expects.
    /// </summary>
    public class RSAKeys
    {
        public string Public { get; }
        public string Private { get; }

        public RSAKeys(string publicKey, string privateKey)
        {
            Public = publicKey;
            Private = privateKey;
        }
    }

    public class CryptoService
    {
        /// <summary>
        /// Hex IV used whenever a caller passes null.
        /// </summary>
        private const string DefaultIv = "37be9458412efd540c1fa6fb26fa247e";
        /// <summary>
        /// Rijndael with a 128-bit block is AES, here in CBC mode with PKCS7 padding; the key
        /// length comes from the hex key each call supplies.
        /// </summary>
        private RijndaelManaged rijndaelManaged = new RijndaelManaged
        {
            Mode = CipherMode.CBC,
            Padding = PaddingMode.PKCS7,
            BlockSize = 128
        };

        /// <summary>
        /// PBKDF2 (Rfc2898DeriveBytes, HMAC-SHA1 by default) over the UTF-8 password and the
        /// hex-decoded salt, returning 32 derived bytes as hex. A null iteration count means 200,
        /// so CreateKeyMaterial(p, s) and CreateKeyMaterial(p, s, 200) give the same result;
        /// Rfc2898DeriveBytes throws on a salt shorter than 8 bytes.
        /// </summary>
        public string CreateKeyMaterial(string password, string salt, int? iterationCount = null)
        {
            var passwordBytes = Encoding.UTF8.GetBytes(password);
            var saltBytes = salt.ToHexArray();

            Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(passwordBytes, saltBytes, iterationCount ?? 200);

            return rfc2898DeriveBytes.GetBytes(32).ToHexString();
        }

        /// <summary>
        /// Encrypts the text as UTF-8 (the StreamWriter default) with the hex key and IV and
        /// returns Base64; on any exception, such as a key of invalid length, it returns an empty
        /// string.
        /// </summary>
        public string EncryptIt(string encryptingString, string keyString, string IVString = null)
        {
            var key = keyString.ToHexArray();
            var IV = (IVString ?? DefaultIv).ToHexArray();

            string result = string.Empty;
            rijndaelManaged.Clear();
            try
            {
                using (var ms = new MemoryStream())
                {
                    using (ICryptoTransform encryptor = rijndaelManaged.CreateEncryptor(key, IV))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        {
                            // Disposing the writer and then the CryptoStream flushes the final
                            // padded block into the MemoryStream; reading it before then would
                            // lose that block.
                            using (var streamWriter = new StreamWriter(cryptoStream))
                            {
                                streamWriter.Write(encryptingString);
                            }
                        }
                    }
                    // MemoryStream.ToArray still works after the CryptoStream has closed the
                    // stream.
                    result = Convert.ToBase64String(ms.ToArray());
                    return result;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                rijndaelManaged.Clear();
            }

            return result;
        }

        /// <summary>
        /// Reverse of EncryptIt: Base64 decode, decrypt, then read as text. Malformed Base64 or a
        /// wrong key or IV, which usually surfaces as a padding error, all come back as an empty
        /// string.
        /// </summary>
        public string DecryptIt(string decryptingString, string keyString, string IVString = null)
        {
            var key = keyString.ToHexArray();
            var IV = (IVString ?? DefaultIv).ToHexArray();

            string result = string.Empty;
            rijndaelManaged.Clear();
            try
            {
                using (var ms = new MemoryStream(Convert.FromBase64String(decryptingString)))
                {
                    using (ICryptoTransform decryptor = rijndaelManaged.CreateDecryptor(key, IV))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                        {
                            using (var streamReader = new StreamReader(cryptoStream))
                            {
                                result = streamReader.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                rijndaelManaged.Clear();
            }

            return result;
        }

        /// <summary>
        /// length counts random bytes, not hex characters.
        /// </summary>
        public string GenerateRandomHex(int length)
        {
            var byteKey = new byte[length];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(byteKey);
            }

            return byteKey.ToHexString();
        }

        /// <summary>
        /// Runs PBKDF2 over 64 random bytes in hex text and a 64-byte random salt, giving 32 bytes
        /// as hex, a length EncryptIt accepts as an AES-256 key.
        /// </summary>
        public string CreateRandomAes()
        {
            string key = GenerateRandomHex(64);
            string salt = GenerateRandomHex(64);

            return CreateKeyMaterial(key, salt);
        }

        /// <summary>
        /// Generates a 1024-bit RSA pair on a background task. The public string is the modulus
        /// alone; the private string is the modulus followed by the private exponent, each
        /// left-padded with zeros to 256 hex characters (128 bytes) so DecryptRSA can split at a
        /// fixed offset.
        /// </summary>
        public async Task<RSAKeys> GenerateRSAKeys()
        {
            return await Task<RSAKeys>.Factory.StartNew(() =>
            {
                var generator = new RsaKeyPairGenerator();
                generator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
                var keys = generator.GenerateKeyPair();
                RsaPrivateCrtKeyParameters privKey = (RsaPrivateCrtKeyParameters)keys.Private;

                // The padding restores leading zero bytes that ToByteArrayUnsigned drops; the
                // private exponent is often shorter than the modulus.
                return new RSAKeys(privKey.Modulus.ToByteArrayUnsigned().ToHexString().PadLeft(256, '0'),
                            privKey.Modulus.ToByteArrayUnsigned().ToHexString().PadLeft(256, '0') + privKey.Exponent.ToByteArrayUnsigned().ToHexString().PadLeft(256, '0'));

            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Takes the modulus as hex and assumes public exponent 0x010001 (65537), the BouncyCastle
        /// generator's default. The input is hex-decoded to bytes; with PKCS#1 v1.5 padding a
        /// 1024-bit key accepts at most 117 bytes. Returns the ciphertext as hex.
        /// </summary>
        public string EncryptRSA(string encryptingString, string publicRSAKey)
        {
            var publicKeyParam = new RsaKeyParameters(false, new BigInteger(publicRSAKey, 16), new BigInteger("010001", 16));
            var engineEnc = new Pkcs1Encoding(new RsaEngine());

            engineEnc.Init(true, publicKeyParam);
            var dataToEncryptionBytes = encryptingString.ToHexArray();

            var encryptedDataBytes = engineEnc.ProcessBlock(dataToEncryptionBytes, 0, dataToEncryptionBytes.Length);
            return encryptedDataBytes.ToHexString();
        }

        public string DecryptRSA(string decryptingString, string privateRSAKey)
        {
            // The first 256 hex characters are the modulus and the rest is the private exponent,
            // matching GenerateRSAKeys; no CRT parameters are used.
            var privKeyParam = new RsaKeyParameters(true, new BigInteger(privateRSAKey.Substring(0, 256), 16), new BigInteger(privateRSAKey.Substring(256), 16));

            var engineDec = new Pkcs1Encoding(new RsaEngine());
            engineDec.Init(false, privKeyParam);

            var encryptedDataBytes = decryptingString.ToHexArray();
            var decryptedDataBytes = engineDec.ProcessBlock(encryptedDataBytes, 0, encryptedDataBytes.Length);

            // Returns the plaintext bytes as hex, mirroring EncryptRSA's hex input.
            return decryptedDataBytes.ToHexString();
        }

        /// <summary>
        /// Lowercase hex of SHA-256 over the UTF-8 text, always 64 characters.
        /// </summary>
        public string GenerateSHA256Hash(string valueString)
        {
            using (System.Security.Cryptography.SHA256 sha256Hash = System.Security.Cryptography.SHA256.Create())
            {
                // ComputeHash - returns byte array  
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(valueString));

                // Convert byte array to a string   
                return string.Concat(bytes.Select(item => item.ToString("x2")));                
            }
        }

        public string GenerateIv(User user)
        {
            // The first 32 hex characters are 16 bytes, the AES block size, so the result fits the
            // IV argument of EncryptIt and DecryptIt; the same email always gives the same IV.
            return GenerateSHA256Hash(user.Email).Substring(0, 32);
        }

        public string GenerateHashPassword(string valueString)
        {
            // Applies the same 32-character truncation of the SHA-256 hex as GenerateIv to an
            // arbitrary value.
            return GenerateSHA256Hash(valueString).Substring(0, 32);
        }
        /// <summary>
        /// Returns a fixed hex salt, identical on every call.
        /// </summary>
        public string GetPinCodeSalt()
        {
            return "d2dd9a91897bf1f44616293bab80ba080e7fb149ea19ee487a1f7ebadb59eaaf";
        }
    }
}
