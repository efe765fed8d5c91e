// Stand-in for the Windows Runtime cryptography types that SecureAES.cs uses
// (Windows.Security.Cryptography.Core), which exist only on Windows. Only the members called
// are here: AES in CBC mode with PKCS7 padding, over System.Security.Cryptography.
using System;
using System.Security.Cryptography;
using Windows.Storage.Streams;
using System.Runtime.InteropServices.WindowsRuntime;

namespace Windows.Security.Cryptography.Core
{
    public static class SymmetricAlgorithmNames
    {
        public static string AesCbcPkcs7
        {
            get { return "AES_CBC_PKCS7"; }
        }
    }

    public class CryptographicKey
    {
        internal byte[] Material;
    }

    public class SymmetricKeyAlgorithmProvider
    {
        public static SymmetricKeyAlgorithmProvider OpenAlgorithm(string algorithm)
        {
            if (algorithm != SymmetricAlgorithmNames.AesCbcPkcs7)
            {
                throw new NotSupportedException(algorithm);
            }
            return new SymmetricKeyAlgorithmProvider();
        }

        public CryptographicKey CreateSymmetricKey(IBuffer keyMaterial)
        {
            return new CryptographicKey { Material = keyMaterial.ToArray() };
        }
    }

    public static class CryptographicEngine
    {
        public static IBuffer Encrypt(CryptographicKey key, IBuffer data, IBuffer iv)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = key.Material;
                aes.IV = iv.ToArray();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = data.ToArray();
                    return encryptor.TransformFinalBlock(plain, 0, plain.Length).AsBuffer();
                }
            }
        }
    }
}
