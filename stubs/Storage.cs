// Replacement for Microsoft.Xna.Framework.Storage, which MonoGame does not have: a storage device
// over a folder of the file system. The folder is the setting GROWINGPAINS_SAVE_DIR (default:
// GrowingPains under the user's local application data); each container is a sub-folder.
// The selector chooses this device at once. Only the members the game calls.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        readonly string root;

        StorageDevice(string root)
        {
            this.root = root;
        }

        public bool IsConnected { get { return true; } }

        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return new CompletedAsyncResult(state, callback);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            string root = Environment.GetEnvironmentVariable("GROWINGPAINS_SAVE_DIR");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GrowingPains");
            return new StorageDevice(root);
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return new CompletedAsyncResult(state, callback, displayName);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            string folder = Path.Combine(root, (string)((CompletedAsyncResult)result).Result);
            Directory.CreateDirectory(folder);
            return new StorageContainer(folder);
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        readonly string folder;

        internal StorageContainer(string folder)
        {
            this.folder = folder;
        }

        public Stream OpenFile(string file, FileMode fileMode, FileAccess fileAccess, FileShare fileShare)
        {
            return new FileStream(Path.Combine(folder, file), fileMode, fileAccess, fileShare);
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(folder, file));
        }

        public void Dispose()
        {
        }
    }
}
