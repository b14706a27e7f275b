/*
 * Groups file entries into all, picture and file lists, each null until assigned.
 */
using FileItems;
using System.Collections.Generic;

namespace FileLists
{
    internal class FileItemGroups
    {
        public List<FileItem> flatAllLists { get; set; } = null;

        public List<FileItem> flatPicLists { get; set; } = null;

        public List<FileItem> flatFileLists { get; set; } = null;
    }
}
