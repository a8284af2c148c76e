/*
 * Static extension methods for hashing, AES-CBC and RSA encryption, and turning PEM or DER key
 * data into .NET RSAParameters. The AES and RSA string overloads feed UTF-8 or Base64 bytes into
 * the byte-array versions. The RSA methods call readPemFromString to get key parameters, then load
 * them into a provider to encrypt or decrypt. Most methods return null or a default RSAParameters
 * on empty input; the SHA-256 and AES ones also log and return null on exceptions. Errors from the
 * RSA and PEM paths reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

using Org.BouncyCastle.Security;
using Org.BouncyCastle.OpenSsl;

using sdk;

namespace solnevo
{
    public static class CryptoExtension
    {
        //SHA256 session
        public const int SHA256_BLOCK_SIZE = 64;

        /// <summary>
        /// Feeds the input to SHA-256 in chunks of blockSize bytes and returns the 32-byte digest.
        /// It returns null when the input is empty or hashing throws; the error is logged.
        /// blockSize must be positive, since a zero chunk never lowers remain.
        /// </summary>
        public static byte[] hashSHA256(this byte[] plain, int blockSize = SHA256_BLOCK_SIZE)
        {
            byte[] digested = null;
            int digestSize = plain.count();
            if (digestSize > 0)
            {
                try
                {
                    using (SHA256CryptoServiceProvider hasher = new SHA256CryptoServiceProvider())
                    {
                        int remain = digestSize;
                        while (remain > 0)
                        {
                            // With 150 bytes and blocks of 64: chunks are 64 at offset 0, 64 at
                            // 64, then 22 at 128. Only that last chunk satisfies remain <=
                            // currentBlockSize, so it goes through TransformFinalBlock.
                            int currentBlockSize = remain <= blockSize ? remain : blockSize;
                            int offset = digestSize - remain;
                            if (remain <= currentBlockSize)
                            {
                                hasher.TransformFinalBlock(plain, offset, currentBlockSize);
                            }
                            else
                            {
                                hasher.TransformBlock(plain, offset, currentBlockSize, plain, offset);
                            }
                            remain -= currentBlockSize;
                        }
                        // Hash can only be read after TransformFinalBlock has run, which the loop
                        // guarantees once remain reaches zero.
                        if (remain == 0)
                        {
                            digested = hasher.Hash;
                        }
                    }
                }
                catch (CryptographicUnexpectedOperationException e) { Profile.printGeneral(-1, "{0}", e); }
                catch (Exception e) { Profile.printGeneral(-1, "{0}", e); }
            }
            return digested;
        }

        //AES-256 session
        public static byte[] encryptAES256(this byte[] plain, byte[] key, byte[] iv)
        {
            // Encrypts with AES in CBC mode with PKCS7 padding and returns the raw ciphertext
            // bytes. It returns null if any argument is null or empty, or if the provider rejects
            // the key or IV; the IV must match the 16-byte block.
            byte[] encrypted = null;
            if ((plain != null && plain.Length != 0) && (key != null && key.Length != 0) && (iv != null && iv.Length != 0))
            {
                try
                {
                    using (AesCryptoServiceProvider aes_ = new AesCryptoServiceProvider())
                    {
                        aes_.KeySize = 256;
                        aes_.BlockSize = 128;
                        aes_.Key = key;
                        aes_.IV = iv;
                        aes_.Mode = CipherMode.CBC;
                        aes_.Padding = PaddingMode.PKCS7;
                        ICryptoTransform encryptor = aes_.CreateEncryptor(aes_.Key, aes_.IV);
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                            {
                                cs.Write(plain, 0, plain.Length);
                                // Writes the padded last block before the buffer is read. Padding
                                // always adds at least one byte, so 20 plaintext bytes give 32
                                // cipher bytes, and 16 give 32 as well.
                                if (!cs.HasFlushedFinalBlock)
                                {
                                    cs.FlushFinalBlock();
                                }
                                encrypted = ms.ToArray();
                            }
                        }
                    }
                }
                catch (CryptographicException e)
                {
                    Profile.printGeneral(-1, "{0}", e.Message);
                    plain = null;
                }
                catch (Exception e)
                {
                    Profile.printGeneral(-1, "{0}", e.Message);
                    plain = null;
                }
            }
            return encrypted;
        }

        /// <summary>
        /// Encrypts the UTF-8 bytes of the string. The result is raw bytes, so it must be
        /// Base64-encoded to round-trip through the string decryptAES256 overload.
        /// </summary>
        public static byte[] encryptAES256(this string plain, byte[] key, byte[] iv)
        {
            return encryptAES256(plain.stringToUTF8Bytes(), key, iv);
        }

        /// <summary>
        /// Inverse of encryptAES256 with the same mode and padding. It returns null on empty
        /// arguments, a wrong key or IV, or bad padding; the last two show up as a
        /// CryptographicException and are logged.
        /// </summary>
        public static byte[] decryptAES256(this byte[] cipher, byte[] key, byte[] iv)
        {
            byte[] decrypted = null;
            if ((cipher != null && cipher.Length != 0) && (key != null && key.Length != 0) && (iv != null && iv.Length != 0))
            {
                try
                {
                    using (AesCryptoServiceProvider aes_ = new AesCryptoServiceProvider())
                    {
                        aes_.KeySize = 256;
                        aes_.BlockSize = 128;
                        aes_.Key = key;
                        aes_.IV = iv;
                        aes_.Mode = CipherMode.CBC;
                        aes_.Padding = PaddingMode.PKCS7;
                        ICryptoTransform decryptor = aes_.CreateDecryptor(aes_.Key, aes_.IV);
                        using (MemoryStream ms = new MemoryStream(cipher))
                        {
                            using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                            {
                                using (MemoryStream stream = new MemoryStream())
                                {
                                    // Reading to the end makes the CryptoStream decrypt the final
                                    // block and strip the PKCS7 padding, so the copied bytes are
                                    // the plaintext only.
                                    cs.CopyTo(stream);
                                    if (!cs.HasFlushedFinalBlock)
                                    {
                                        cs.FlushFinalBlock();
                                    }
                                    decrypted = stream.ToArray();
                                }
                            }
                        }
                    }
                }
                catch (CryptographicException e)
                {
                    Profile.printGeneral(-1, "{0}", e.Message);
                    decrypted = null;
                }
                catch (Exception e)
                {
                    Profile.printGeneral(-1, "{0}", e.Message);
                    decrypted = null;
                }
            }
            return decrypted;
        }

        /// <summary>
        /// Expects Base64 text, as opposed to the raw bytes the byte-array overload takes.
        /// </summary>
        public static byte[] decryptAES256(this string cipher, byte[] key, byte[] iv)
        {
            return decryptAES256(cipher.fromBase64(), key, iv);
        }

        //RSA session
        public static byte[] encryptRSA(this string plain, byte[] key, bool oaepPadding = false)
        {
            // Encrypts the UTF-8 bytes of the string with an RSA key given as UTF-8 PEM text; a
            // private key PEM also works. Exceptions are not caught here. Nothing is encrypted
            // when the text is empty or the PEM yields no parameters. With PKCS#1 v1.5 padding the
            // payload is limited to the modulus size minus 11 bytes, for example 245 bytes for a
            // 2048-bit key.
            byte[] encrypted = null;
            byte[] payload = plain.stringToUTF8Bytes();
            if (payload != null && payload.Length != 0 && key != null && key.Length != 0)
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    var pKey = sdk.StringEncoding.utf8BytesToString(key).readPemFromString();
                    if (pKey.has())
                    {
                        rsa.ImportParameters(pKey.value());
                        using (RSACryptoServiceProvider rsaPublic = new RSACryptoServiceProvider(4096))
                        {
                            // Only the public part is exported (false), so encryption uses just
                            // the modulus and exponent, even when the PEM held a private key.
                            RSAParameters rsaParameters = rsa.ExportParameters(false);
                            rsaPublic.ImportParameters(rsaParameters);
                            encrypted = rsaPublic.Encrypt(payload, oaepPadding);
                        }
                    }
                }
            }
            return encrypted;
        }

        public static byte[] decryptRSA(this string cipher, byte[] key, bool oaepPadding = false)
        {
            // Decrypts Base64 ciphertext with a PEM private key; oaepPadding must match the
            // setting used for encryption.
            byte[] decrypted = null;
            byte[] payload = cipher.fromBase64();
            if (payload != null && payload.Length != 0 && key != null && key.Length != 0)
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    var pKey = sdk.StringEncoding.utf8BytesToString(key).readPemFromString();
                    if (pKey.has())
                    {
                        rsa.ImportParameters(pKey.value());
                        using (RSACryptoServiceProvider rsaPrivate = new RSACryptoServiceProvider(4096))
                        {
                            // Exporting with true needs the private parameters. A PEM holding only
                            // a public key cannot be used here.
                            RSAParameters rsaParameters = rsa.ExportParameters(true);
                            rsaPrivate.ImportParameters(rsaParameters);
                            decrypted = rsaPrivate.Decrypt(payload, oaepPadding);
                        }
                    }
                }
            }
            return decrypted;
        }

        /// <summary>
        /// Parses the first PEM object in the text. A key-pair object, as BouncyCastle returns for
        /// a private key in the older format, contributes its private half; any other object is
        /// used as it is.
        /// </summary>
        public static RSAParameters? readPemFromString(this string pem)
        {
            RSAParameters? rsaParams = null;
            using (StringReader sr = new StringReader(pem))
            {
                var pr = new PemReader(sr);
                var readObject = pr.ReadObject();
                var keyPair = readObject as Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair;
                // An object that is not an asymmetric key makes this cast throw, and the exception
                // is not handled here.
                var keyObject = (Org.BouncyCastle.Crypto.AsymmetricKeyParameter)(keyPair != null ? keyPair.Private : readObject);
                var crtKey = keyObject as Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters;
                // A CRT private key gives full private parameters. Otherwise the key is treated as
                // a plain RSA key, which for a public key gives modulus and exponent only.
                rsaParams = crtKey != null
                    ? DotNetUtilities.ToRSAParameters(crtKey)
                    : DotNetUtilities.ToRSAParameters((Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters)keyObject);
            }
            return rsaParams;
        }

        /// <summary>
        /// Decode X509 Subject Public Key Info
        /// </summary>
        public static byte[] getPemBytesFromSpki(this byte[] spkiBytes)
        {
            // Strips the PEM public-key markers and Base64-decodes the body, so the result is the
            // binary key structure, not PEM text. The markers are only removed when written
            // exactly with "\n" line breaks as shown.
            return spkiBytes.utf8BytesToString()
                .Replace("-----BEGIN PUBLIC KEY-----\n", "")
                .Replace("\n-----END PUBLIC KEY-----", "")
                .Trim().fromBase64();
        }

        /// <summary>
        /// Decode X509 PEM Subject Public Key
        /// </summary>
        public static RSAParameters rsaParametersFromPemBytes(this byte[] pem)
        {
            // Empty input returns the default struct, with a null Modulus and Exponent.
            RSAParameters result = default(RSAParameters);
            if (pem.count() > 0)
            {
                var asnData = new AsnEncodedData(pem);
                // Input must be the binary SubjectPublicKeyInfo, such as the output of
                // getPemBytesFromSpki. A non-RSA key makes the cast throw to the caller.
                Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters key = (Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters)Org.BouncyCastle.Security.PublicKeyFactory.CreateKey(asnData.RawData);
                if (key != null)
                {
                    // ToByteArrayUnsigned drops any leading sign byte, which is the form
                    // RSAParameters expects.
                    result.Modulus = key.Modulus?.ToByteArrayUnsigned();
                    result.Exponent = key.Exponent?.ToByteArrayUnsigned();
                }
            }
            return result;
        }
        /// <summary>
        /// Walks the binary SubjectPublicKeyInfo by hand to pull out the modulus and exponent. Any
        /// mismatch, or running past the end of the data, returns the default struct.
        /// </summary>
        public static RSAParameters decodeX509PublicKey(this byte[] x509key)
        {
            RSAParameters result = default(RSAParameters);
            if (x509key != null)
            {
                // encoded OID sequence for  PKCS #1 rsaEncryption szOID_RSA_RSA = "1.2.840.113549.1.1.1"
                byte[] seqOID = { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };
                // read asn.1 encoded SubjectPublicKeyInfo blob
                using (MemoryStream mem = new MemoryStream(x509key))
                {
                    using (BinaryReader binr = new BinaryReader(mem))    //wrap Memory Stream with BinaryReader for easy reading
                    {
                        ushort offset = 0;
                        try
                        {
                            // alive gates each later step. Once one header check fails, no more
                            // bytes are read and result stays default.
                            bool alive = true;
                            if (alive)
                            {
                                offset = binr.ReadUInt16();
                                if (offset == 0x8130)
                                    binr.ReadByte();   //advance 1 byte
                                else if (offset == 0x8230)
                                    binr.ReadInt16();  //advance 2 bytes
                                else
                                    alive = false;
                            }
                            if (alive && !binr.ReadBytes(15).SequenceEqual(seqOID))   //read the Sequence OID
                            {
                                alive = false;  //make sure Sequence for OID is correct
                            }
                            if (alive)
                            {
                                offset = binr.ReadUInt16();
                                if (offset == 0x8103)
                                    binr.ReadByte();   //advance 1 byte
                                else if (offset == 0x8203)
                                    binr.ReadInt16();  //advance 2 bytes
                                else
                                    alive = false;
                            }
                            if (alive && binr.ReadByte() != 0x00)   //expect null byte next
                            {
                                alive = false;
                            }
                            if (alive)
                            {
                                offset = binr.ReadUInt16();
                                if (offset == 0x8130)
                                    binr.ReadByte();   //advance 1 byte
                                else if (offset == 0x8230)
                                    binr.ReadInt16();  //advance 2 bytes
                                else
                                    alive = false;
                            }
                            byte highbyte = 0x00;
                            byte lowbyte = 0x00;
                            if (alive)
                            {
                                offset = binr.ReadUInt16();
                                if (offset == 0x8102)
                                    lowbyte = binr.ReadByte();  // read next bytes which is bytes in modulus
                                else if (offset == 0x8202)
                                {
                                    highbyte = binr.ReadByte(); //advance 2 bytes
                                    lowbyte = binr.ReadByte();
                                }
                                else
                                    alive = false;
                            }
                            if (alive)
                            {
                                // Joins the length bytes little-endian. With highbyte 0x01 and
                                // lowbyte 0x01 this gives 257, which drops to 256 if a leading
                                // zero byte follows.
                                byte[] addon = { lowbyte, highbyte, 0x00, 0x00 };
                                int modsize = BitConverter.ToInt32(addon, 0);
                                // Peeks at the next byte and then seeks back, so the leading-zero
                                // test does not consume modulus data.
                                byte firstbyte = binr.ReadByte();
                                binr.BaseStream.Seek(-1, SeekOrigin.Current);
                                if (firstbyte == 0x00)
                                {
                                    binr.ReadByte();    //skip this null byte
                                    modsize -= 1;   //reduce modulus buffer size by 1
                                }
                                byte[] modulus = binr.ReadBytes(modsize);   //read the modulus bytes
                                if (binr.ReadByte() == 0x02)    //expect an Integer for the exponent data
                                {
                                    // The exponent length is taken from one byte, so exponents
                                    // longer than 255 bytes are not read correctly.
                                    int expbytes = (int)binr.ReadByte();    // should only need one byte for actual exponent data (for all useful values)
                                    byte[] exponent = binr.ReadBytes(expbytes);
                                    Profile.printGeneral(-1, "Exponent : {0}", exponent.toHexString());
                                    Profile.printGeneral(-1, "Modulus  : {0}", modulus.toHexString());
                                    RSAParameters rsaParameters = new RSAParameters { Modulus = modulus, Exponent = exponent };
                                    result = rsaParameters;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            // Closes the reader inside finally, so this runs even when a read
                            // throws and the catch swallows it.
                            binr.Close();
                        }
                    }
                }
            }
            return result;
        }

        
    }
}
