/*
 * Carries the display data for one file or picture entry: a picture, a file image, several text
 * fields, a save path and a sort order. It also holds pending text and a block list, which are
 * reached through getter and setter methods.
 */
using System;
using System.Collections.Generic;
using CPF.Documents;
using CPF.Drawing;

namespace FileItems
{
    internal class FileItem
    {
        public long SortOrder = 0;

        private string pendingText;
        /// <summary>
        /// Null until SetBlocks is called. GetBlocks returns this same list, so edits to it change
        /// the item.
        /// </summary>
        private List<CPF.Documents.Block> hitBlocks;

        public CPF.Drawing.Image Picture { get; set; }
        public String mainStr { get; set; }
        public String dateStr { get; set; }
        public String content { get; set; }
        public String fileDelTip { get; set; }
        public String contentImg { get; set; }
        public String rightNameF { get; set; }
        public CPF.Drawing.Bitmap FileImg { get; set; }
        public string FileName { get; set; }

        public string GetPendingText()
        {
            return this.pendingText;
        }

        public void SetPendingText(string text)
        {
            this.pendingText = text;
        }

        public String fileSavePath { get; set; }

        public List<CPF.Documents.Block> GetBlocks()
        {
            return this.hitBlocks;
        }

        public void SetBlocks(List<CPF.Documents.Block> blocks)
        {
            this.hitBlocks = blocks;
        }
    }
}
