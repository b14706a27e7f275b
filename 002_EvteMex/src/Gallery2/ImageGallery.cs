/*
 * Shows every image from Assets.AvatarCache.GetHeadImageList as a 25x25 picture in a 290-wide
 * wrapping panel and reports a click to subscribers as the image's list index plus the image.
 * Subscribers live in one multicast delegate field changed through lock-free add and remove
 * methods.
 */
using System;
using System.Diagnostics;
using CPF;
using CPF.Controls;
using CPF.Design;
using CPF.Drawing;
using CPF.Input;

namespace Gallery2
{
    [DesignerLoadStyle("res://EvteMex.Flat.Linux.Controls/Stylesheet1.css")]
    class ImageGallery : Control
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        System.Action<int, Image> imageSelected;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        WrapPanel wrapPanelValue;
        public void AddImageSelectedHandler(System.Action<int, Image> e)
        {
            System.Action<int, Image> g = imageSelected;
            System.Action<int, Image> s;
            // Retries until CompareExchange sees the same delegate that was combined from, so a
            // handler added by another thread at the same moment is not lost.
            do
            {
                s = g;
                System.Action<int, Image> t = (System.Action<int, Image>)Delegate.Combine(s, e);
                g = System.Threading.Interlocked.CompareExchange(ref imageSelected, t, s);
            }
            while ((object)g != (object)s);
        }

        /// <summary>
        /// Same retry pattern; removing a handler that was never added leaves the list as it was.
        /// </summary>
        public void RemoveImageSelectedHandler(System.Action<int, Image> e)
        {
            System.Action<int, Image> g = imageSelected;
            System.Action<int, Image> s;
            do
            {
                s = g;
                System.Action<int, Image> t = (System.Action<int, Image>)Delegate.Remove(s, e);
                g = System.Threading.Interlocked.CompareExchange(ref imageSelected, t, s);
            }
            while ((object)g != (object)s);
        }

        public WrapPanel wrapPanel
        {
            get => wrapPanelValue;
            set => wrapPanelValue = value;
        }

        /// <summary>
        /// Each picture's Tag holds its list index, so the click handler can report which image was
        /// chosen.
        /// </summary>
        protected override void InitializeComponent()
        {
            Children.Add(new WrapPanel() { BorderThickness = new Thickness(2f, 2, 2, 2), BorderType = BorderType.BorderThickness, BorderFill = "#1f2933", PresenterFor = this, Name = "wrapPanel", Width = 290, Background = "#606266" });
            wrapPanel = FindPresenterByName<WrapPanel>("wrapPanel");
            for (int i = 0; i < Assets.AvatarCache.GetHeadImageList().Count; i++)
            {
                Picture picture = new Picture() { Source = Assets.AvatarCache.GetHeadImageList()[i], Width = 25, Height = 25, Stretch = Stretch.Fill, MarginBottom = 3, MarginTop = 3, MarginLeft = 10 };
                picture.Tag = i;
                picture.MouseDown += OnImageMouseDown;
                wrapPanel.Children.Add(picture);
            }
        }

        public void OnImageMouseDown(object sender, MouseButtonEventArgs e)
        {
            Picture emotion = (Picture)sender;
            Image bitmapImage = (Image)emotion.Source;
            if ((object)imageSelected != null)
            {
                // The third picture has Tag 2, so handlers receive 2 and that picture's Source.
                imageSelected(Convert.ToInt32((emotion).Tag), bitmapImage);
            }
        }
    }
}
