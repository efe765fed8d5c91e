/*
 * Encrypts a file's whole contents with AES in CBC mode with PKCS7 padding through the Windows
 * Runtime crypto API, and writes the ciphertext as a new timestamped file in a fixed folder under
 * local app data.
 */
using System;
using Windows.Storage;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using System.IO;

public class SecureAES
{

    /// <summary>
    /// Key and IV arrive base64-encoded; the key must decode to 16, 24 or 32 bytes and the IV to
    /// 16. Any bad input or I/O failure is caught and reported as false. The IV is not written to
    /// the output, so decryption needs the same IV.
    /// </summary>
    public async Task<bool> EncryptAesFileAsync(StorageFile fileForEncryption, string aesKey256, string iv16lenght)
    {
        try
        {   
            IBuffer DecryptKeyMaterial = Convert.FromBase64String(aesKey256).AsBuffer();
            IBuffer DecryptIVMaterial = Convert.FromBase64String(iv16lenght).AsBuffer();
            
            var provider = SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithmNames.AesCbcPkcs7);
            CryptographicKey m_key = provider.CreateSymmetricKey(DecryptKeyMaterial);

            // Read all
            IBuffer pBufferMsg = await FileIO.ReadBufferAsync(fileForEncryption);
            IBuffer encryptedMessage = CryptographicEngine.Encrypt(m_key, pBufferMsg, DecryptIVMaterial);

            //檔名會加上亂數隨機碼，使用 {EA96AA9C-93AD-4BB9-A539-41D62F18EDB7}當資料夾目錄，不會有撞名的問題。
            string Path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).ToString() + @"\Temp\{EA96AA9C-93AD-4BB9-A539-41D62F18EDB7}\";
            if (!Directory.Exists(Path))
                System.IO.Directory.CreateDirectory(Path);
                // Only the CreateDirectory call belongs to the if; this line and the ones after it
                // run in every case despite their indentation.
                StorageFolder localFolder = await StorageFolder.GetFolderFromPathAsync(Path);
                // local file name 真實檔名
                string timeStamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
                StorageFile encryptedFile = await localFolder.CreateFileAsync("ACUTLog_"+timeStamp+ ".logE", CreationCollisionOption.GenerateUniqueName);
                await FileIO.WriteBufferAsync(encryptedFile, encryptedMessage);

            return true;

        }
        catch (Exception error)
        {
            return false;
        }


    }






}
