// Stand-in for the object storage ("Cos") that role exports are sent to: a local folder that
// keeps each object it is sent as a file under its key, and gives it back.
using System.IO;

namespace Stubs
{
    public class CosStorage
    {
        private readonly string root;

        public CosStorage(string root)
        {
            this.root = root;
        }

        public void Put(string key, byte[] data)
        {
            string file = Path.Combine(this.root, key);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, data);
        }

        /// <summary>
        /// The object of the key, or null.
        /// </summary>
        public byte[] Get(string key)
        {
            string file = Path.Combine(this.root, key);
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }
    }
}
