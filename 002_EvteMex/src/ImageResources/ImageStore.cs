/*
 * Static holder for the app icon, logo image and emoji images keyed by uint. SetResources replaces
 * all three together by storing the given references; until it runs, all three fields are null.
 */
namespace ImageResources
{
    using System.Collections.Generic;
    using System.Drawing;

    internal static class ImageStore
    {
        public static System.Drawing.Icon AppIcon;
        public static System.Drawing.Image LogoImage;
        public static System.Collections.Generic.Dictionary<uint, System.Drawing.Image> EmojiImages;

        public static void SetResources(System.Drawing.Icon icon, System.Drawing.Image logo, System.Collections.Generic.Dictionary<uint, System.Drawing.Image> emojis)
        {
            AppIcon = icon;
            LogoImage = logo;
            // The dictionary is stored by reference, so later changes to the caller's dictionary
            // are visible here.
            EmojiImages = emojis;
        }
    }
}
