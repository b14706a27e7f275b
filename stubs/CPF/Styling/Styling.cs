// Stand-in for CPF's styling and resources (CPF is a UI framework served by no registry):
// triggers are kept and do nothing more; images come from files, and a missing one is normal.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CPF.Drawing;

namespace CPF.Styling
{
    public static class ResourceManager
    {
        /// <summary>The image shown when one cannot be read.</summary>
        public static Image ErrorImage { get; set; }

        /// <summary>The image at a path (relative paths from the program's directory); null when there is none.</summary>
        public static Task<Image> GetImage(string path, bool cache = true)
        {
            return Task.FromResult(Load(path));
        }

        public static void GetImage(string path, Action<Image> action, bool cache = true)
        {
            action(Load(path));
        }

        public static Task<Stream> GetStream(string path)
        {
            string file = Resolve(path);
            return Task.FromResult<Stream>(file == null ? null : File.OpenRead(file));
        }

        private static Image Load(string path)
        {
            string file = Resolve(path);
            return file == null ? null : Image.FromFile(file);
        }

        private static string Resolve(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (path.StartsWith("res://")) path = path.Substring("res://".Length);
            if (File.Exists(path)) return path;
            string p = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            return File.Exists(p) ? p : null;
        }
    }
}

namespace CPF
{
    /// <summary>Named resources of the loaded styles; styles load nothing here, so none is found.</summary>
    public static class Resource
    {
        public static T GetResource<T>(string key)
        {
            return default(T);
        }
    }
}
