/*
 * Holds one entry of a file listing (name, full path, size, creation time, file-or-folder flag and
 * tooltip) and tells bound views about changes through INotifyPropertyChanged. Each setter stores
 * its value and then raises PropertyChanged for the affected property names, so listeners re-read
 * them from the getters. The icon is not stored: FileIco is computed on each read from IsFile and
 * Name, which is why a change to Name also announces FileIco.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using AppResources;

namespace FileBrowser
{
    class FileItem : INotifyPropertyChanged
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PropertyChangedEventHandler propertyChanged;
        private string name;
        private string fullName;
        private long size;
        private DateTime createTime;
        private bool isFile;
        private string toolTip;
        /// <summary>
        /// Subscribing and unsubscribing take no lock. Each accessor reads the current delegate,
        /// builds a combined or reduced copy, and swaps it in with Interlocked.CompareExchange only
        /// if no other thread changed the field in the meantime.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                PropertyChangedEventHandler x = propertyChanged;
                PropertyChangedEventHandler y;
                do
                {
                    y = x;
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler) Delegate.Combine(y, value);
                    // If CompareExchange returns a delegate other than the one combined from,
                    // another thread changed the field first, so the loop retries from that newer
                    // value.
                    x = Interlocked.CompareExchange(ref propertyChanged, value2, y);
                }
                while ((object) x != y);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                PropertyChangedEventHandler x = propertyChanged;
                PropertyChangedEventHandler y;
                do
                {
                    y = x;
                    // Same retry loop as in add; removing a handler that was never added leaves
                    // the delegate unchanged.
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler) Delegate.Remove(y, value);
                    x = Interlocked.CompareExchange(ref propertyChanged, value2, y);
                }
                while ((object) x != y);
            }
        }
        /// <summary>
        /// Leaves name, path, size and time at their defaults and treats the item as a file until
        /// IsFile is set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FileItem()
        {
            isFile = true;
            toolTip = null;
        }

        /// <summary>
        /// Sets the displayed fields but not FullName, which callers assign separately; no change
        /// events fire because nothing can be subscribed yet.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FileItem(string szName, long lSize, DateTime timeCreat, bool isFile)
        {
            this.isFile = true;
            toolTip = null;
            name = szName;
            size = lSize;
            createTime = timeCreat;
            this.isFile = isFile;
        }

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return name;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                name = value;
                // For files the icon is chosen from Name, so listeners are told to reload the icon
                // as well as the text.
                if (propertyChanged != null)
                    this.propertyChanged((object) this, new PropertyChangedEventArgs("Name"));
                if (propertyChanged != null)
                    this.propertyChanged((object) this, new PropertyChangedEventArgs("FileIco"));
            }
        }

        public string FullName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return fullName;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                fullName = value;
                if (propertyChanged != null)
                    this.propertyChanged((object) this, new PropertyChangedEventArgs("FileIco"));
            }
        }

        public long Size
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return size;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                size = value;
                if (propertyChanged != null)
                    this.propertyChanged((object) this, new PropertyChangedEventArgs("Size"));
            }
        }

        public DateTime CreatTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return createTime;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                createTime = value;
                if (propertyChanged != null)
                    this.propertyChanged((object) this, new PropertyChangedEventArgs("CreatTime"));
            }
        }

        public bool IsFile
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return isFile;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                isFile = value;
                if (propertyChanged != null)
                    this.propertyChanged((object) this, new PropertyChangedEventArgs("IsFile"));
            }
        }
        
        public string ToolTip
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return toolTip;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                toolTip = value;
                if (propertyChanged != null)
                    this.propertyChanged((object) this, new PropertyChangedEventArgs("ToolTip"));
            }
        }

        /// <summary>
        /// Recomputed on every read rather than cached. A file gets the icon returned by
        /// ResourceDialogs.LoadKindIcon for its Name, while every folder gets the same embedded
        /// folder bitmap.
        /// </summary>
        public CPF.Drawing.Bitmap FileIco
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (isFile)
                    return ResourceDialogs.LoadKindIcon(Name);
                return ResourceDialogs.LoadResourceBitmap("EvteMex.Flat.Linux.Icons.folder.ico");
            }
        }
    }
}
