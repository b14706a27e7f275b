/*
 * Holds an image cache's mutable state: per-key counts, per-key images and the last error text, as
 * internal fields that callers read and write directly.
 */
using System.Collections.Generic;
using CPF;
using CPF.Drawing;
using CPF.Controls;
using CPF.Threading;
using CPF.Styling;

namespace App.Imaging.Cache
{
    internal class ImageCacheState
    {
        internal Dictionary<int, int> countsByKey;
        internal Dictionary<int, CPF.Drawing.Image> imagesByKey;
        internal string lastError;

        public ImageCacheState()
        {
            // Both maps start empty, and nothing here keeps their keys in step.
            countsByKey = new Dictionary<int, int>();
            imagesByKey = new Dictionary<int, CPF.Drawing.Image>();
            lastError = "";
        }
    }
}
