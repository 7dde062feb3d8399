// Stand-in for XNA's Microsoft.Xna.Framework.Storage: a container is a real folder under the
// user's local data folder, MooXna/<gamertag>/<container>, so two copies with different
// gamertags do not share their settings. MOOXNA_STORAGE sets another root folder.
using System;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        public bool IsConnected { get { return true; } }

        public StorageContainer OpenContainer(string titleName)
        {
            string root = Environment.GetEnvironmentVariable("MOOXNA_STORAGE");
            if (string.IsNullOrEmpty(root))
            {
                root = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "MooXna", Gamer.LocalGamertag);
            }
            string path = System.IO.Path.Combine(root, titleName);
            Directory.CreateDirectory(path);
            return new StorageContainer(path);
        }
    }

    public class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public void Dispose()
        {
        }
    }
}
