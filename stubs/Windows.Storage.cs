// Stand-in for the Windows Runtime storage types that Program.cs and SecureAES.cs use
// (Windows.Storage, Windows.Storage.Streams and the AsBuffer extension), which exist only on
// Windows. Only the members called are here, doing their work on System.IO over byte arrays.
using System.IO;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using System.Runtime.InteropServices.WindowsRuntime;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        private class ByteBuffer : IBuffer
        {
            public byte[] Bytes;
        }

        public static IBuffer AsBuffer(this byte[] source)
        {
            return new ByteBuffer { Bytes = source };
        }

        public static byte[] ToArray(this IBuffer source)
        {
            return ((ByteBuffer)source).Bytes;
        }
    }
}

namespace Windows.Storage
{
    public enum CreationCollisionOption
    {
        GenerateUniqueName = 0,
    }

    public class StorageFile
    {
        public string Path { get; private set; }

        internal StorageFile(string path)
        {
            Path = path;
        }
    }

    public class StorageFolder
    {
        public string Path { get; private set; }

        public static Task<StorageFolder> GetFolderFromPathAsync(string path)
        {
            if (!Directory.Exists(path))
            {
                throw new FileNotFoundException("Folder not found.", path);
            }
            return Task.FromResult(new StorageFolder { Path = path });
        }

        public Task<StorageFile> GetFileAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File not found.", path);
            }
            return Task.FromResult(new StorageFile(path));
        }

        // GenerateUniqueName: "name.ext", else the first free "name (2).ext", "name (3).ext", ...
        public Task<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            string path = System.IO.Path.Combine(Path, desiredName);
            for (int i = 2; File.Exists(path); i++)
            {
                path = System.IO.Path.Combine(Path, System.IO.Path.GetFileNameWithoutExtension(desiredName) + " (" + i + ")" + System.IO.Path.GetExtension(desiredName));
            }
            File.Create(path).Dispose();
            return Task.FromResult(new StorageFile(path));
        }
    }

    public static class FileIO
    {
        public static Task<IBuffer> ReadBufferAsync(StorageFile file)
        {
            return Task.FromResult(File.ReadAllBytes(file.Path).AsBuffer());
        }

        public static Task WriteBufferAsync(StorageFile file, IBuffer buffer)
        {
            File.WriteAllBytes(file.Path, buffer.ToArray());
            return Task.CompletedTask;
        }
    }
}
