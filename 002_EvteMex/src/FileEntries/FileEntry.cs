/*
 * Plain holder of an entry's name, path, file flag and visibility flag, each stored exactly as
 * passed in, with no validation.
 */
namespace FileEntries
{
    internal class FileEntry
    {
        /// <summary>
        /// With the parameterless constructor, name and path stay null while isFile and isVisible
        /// stay true.
        /// </summary>
        private string name = null;
        private string path = null;
        private bool isFile = true;
        private bool isVisible = true;

        public FileEntry()
        {
        }

        public FileEntry(string name, string path, bool isFile, bool isVisible)
        {
            this.name = name;
            this.path = path;
            this.isVisible = isVisible;
            this.isFile = isFile;
        }

        public string GetName()
        {
            return name;
        }

        public void SetName(string value)
        {
            name = value;
        }

        public string GetPath()
        {
            return path;
        }

        public void SetPath(string value)
        {
            path = value;
        }

        /// <summary>
        /// Unlike the other fields, this flag is exposed as a property rather than through Get/Set
        /// methods.
        /// </summary>
        public bool IsFile
        {
            get
            {
                return isFile;
            }
            set
            {
                isFile = value;
            }
        }

        public bool GetIsVisible()
        {
            return isVisible;
        }

        public void SetIsVisible(bool value)
        {
            isVisible = value;
        }
    }
}
