/*
 * Downloads one URL into a local file over HTTP, either blocking on the caller's thread through
 * DownloadFile or on a background thread started by Start. The background path runs RunDownload,
 * which copies the response in 1 KB chunks while watching the stopped and paused flags that Cancel
 * and SetPaused change from other threads. It reports through the OnDownload, ProgressChanged,
 * Completed and Error events registered by the Add/Remove methods. Both paths delete any existing
 * target file first, append into a fresh one, and call ReleaseResources on their exits so the file
 * and response streams are closed.
 */
using System;
using System.Net;
using System.IO;
using System.Threading;
using ESBasic;
using ESBasic.Helpers;
using EvteMex.Flat.Linux.Helpers;

namespace HttpDownload
{
    class HttpFileDownloader
    {
        private string url;
        private string localFileName;
        /// <summary>
        /// True while no background download runs; Start launches a thread only when it is set, and
        /// RunDownload clears it when the thread begins.
        /// </summary>
        private bool stopped;
        /// <summary>
        /// Checked on each loop pass in RunDownload; while it is set the worker sleeps in 100 ms
        /// steps without reading.
        /// </summary>
        private bool paused;
        /// <summary>
        /// Kept in fields so ReleaseResources can close them from any exit path; null once closed.
        /// </summary>
        private FileStream fileStream;
        private Stream responseStream;
        private Thread thread;

        //后台下载完成后发生。不会在Download中被触发（主线程中）
        private event CbGeneric<HttpFileDownloader> Completed;

        //下载时发生。不会在Download中被触发（主线程中）
        private event CbGeneric<HttpFileDownloader, ulong, ulong> ProgressChanged;

        //发生错误时发生。不会在Download中被触发（主线程中）
        private event CbGeneric<HttpFileDownloader, string> Error;

        //将要下载（在Download之前触发）
        private event CbGeneric<HttpFileDownloader> OnDownload;
        /// <summary>
        /// Written by Start, Cancel and SetPaused on the caller's side and by RunDownload when it
        /// ends; an exception in RunDownload leaves it unchanged.
        /// </summary>
        private HttpDownloaderState state;
        /// <summary>
        /// Taken from the response Content-Length; an unknown length of -1 turns into
        /// ulong.MaxValue after the cast, until a background download completes with the count
        /// received.
        /// </summary>
        private ulong contentLength;  //file length

        public void AddCompletedHandler(CbGeneric<HttpFileDownloader> handler)
        {
            this.Completed += handler;
        }

        public void RemoveCompletedHandler(CbGeneric<HttpFileDownloader> handler)
        {
            this.Completed -= handler;
        }

        public void AddProgressHandler(CbGeneric<HttpFileDownloader, ulong, ulong> handler)
        {
            this.ProgressChanged += handler;
        }

        public void RemoveProgressHandler(CbGeneric<HttpFileDownloader, ulong, ulong> handler)
        {
            this.ProgressChanged -= handler;
        }

        public void AddFailedHandler(CbGeneric<HttpFileDownloader, string> handler)
        {
            this.Error += handler;
        }

        public void RemoveFailedHandler(CbGeneric<HttpFileDownloader, string> handler)
        {
            this.Error -= handler;
        }

        public void AddStartedHandler(CbGeneric<HttpFileDownloader> handler)
        {
            this.OnDownload += handler;
        }

        public void RemoveStartedHandler(CbGeneric<HttpFileDownloader> handler)
        {
            this.OnDownload -= handler;
        }

        //Properties 
        public HttpDownloaderState State
        {
            get { return state; }
        }

        //name of the file to be download, extract from Url (have no path)
        public string FileName
        {
            get { return FileHelper.GetFileNameNoPath(localFileName); }

        }
        //full length of the file 
        public ulong GetTotalBytes() => contentLength;
        //file fullname(path to file + file name)
        public string GetTargetPath() => localFileName;
        
        public HttpFileDownloader(string url, string localFileName)
        {
            stopped = true;
            paused = false;
            fileStream = null;
            responseStream = null;
            thread = null;
            contentLength = 0;
            this.url = url;
            this.localFileName = localFileName;
            // A file already at the target path is removed as soon as the downloader is
            // constructed, before any download starts.
            if (File.Exists(this.localFileName))
            {
                File.Delete(this.localFileName);
            }
        }

        //begin the download task in another thread
        public void Start()
        {
            // A second Start while a background download is running does nothing.
            if (!stopped)
            {
                return;
            }
            this.thread = new Thread(new ThreadStart(this.RunDownload));
            this.thread.Start();
            state = HttpDownloaderState.Running;
        }

        //cancel the download
        public void Cancel()
        {
            if (stopped)
            {
                return;
            }
            // Only raises the flag; the background loop sees it before its next chunk, releases
            // the streams and fires Error.
            stopped = true;
            state = HttpDownloaderState.Cancelled;
        }

        //pause the downloading
        public void SetPaused(bool pause)
        {
            // Pausing and resuming only flip the flag and the state; the worker keeps the chunk it
            // already read and writes it once paused is false again.
            if (pause)
            {
                paused = pause;
                state = HttpDownloaderState.Paused;

            }
            else
            {
                paused = pause;
                state = HttpDownloaderState.Running;
            }
        }

        //Blocking method to download file
        public string DownloadFile()
        {
            try
            {
                if (File.Exists(localFileName))
                {
                    File.Delete(localFileName);
                }
                // FileMode.Append on a file just deleted starts writing at offset zero;
                // FileShare.ReadWrite lets other code open the file while it grows.
                fileStream = new FileStream(localFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                WebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
                WebResponse response = webRequest.GetResponse();
                HttpWebResponse httpWebResponse = response as HttpWebResponse;
                contentLength = (ulong)httpWebResponse.ContentLength;
                responseStream = response.GetResponseStream();
                byte[] array = new byte[1024];
                ulong num = 0;
                int num2 = responseStream.Read(array, 0, array.Length);
                // With a known length the copy stops once that many bytes have arrived. For
                // example, a Content-Length of 2500 is copied as 1024, 1024 and 452 bytes, after
                // which num equals 2500. An unknown length became ulong.MaxValue, so the loop runs
                // until Read returns 0.
                while (num2 > 0 && num < contentLength)
                {
                    num += (ulong)num2;
                    fileStream.Write(array, 0, num2);
                    num2 = responseStream.Read(array, 0, array.Length);
                }
                // Fewer bytes than a known Content-Length means the stream ended early, and null
                // is returned with the partial file left in place; with an unknown length,
                // whatever arrived counts as the whole file.
                if (num < contentLength && httpWebResponse.ContentLength >= 0)
                {
                    this.ReleaseResources();
                    return null;
                }
                fileStream.Flush();
                ReleaseResources();
                return localFileName;
            }
            catch (Exception)
            {
                ReleaseResources();
                if (File.Exists(localFileName))
                {
                    File.Delete(localFileName);
                }
                return null;
            }
        }

        //which executed in thread
        //download file from a url
        private void RunDownload()
        {
            try
            {
                // Cleared here on the worker thread, so Cancel has no effect until the worker has
                // reached this line.
                stopped = false;
                if (File.Exists(localFileName))
                {
                    File.Delete(localFileName);
                }
                fileStream = new FileStream(localFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                WebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
                WebResponse response = webRequest.GetResponse();
                HttpWebResponse httpWebResponse = response as HttpWebResponse;
                contentLength = (ulong)httpWebResponse.ContentLength;
                responseStream = response.GetResponseStream();
                byte[] array = new byte[1024];
                ulong num = 0;
                int num2 = responseStream.Read(array, 0, array.Length);
                // OnDownload fires after the response and its first chunk are in hand, so a
                // handler can already read GetTotalBytes.
                if (this.OnDownload != null)
                {
                    this.OnDownload(this);
                }
                while (num2 > 0 && !stopped && num < contentLength)
                {
                    if (paused)
                    {
                        Thread.Sleep(100);
                    }
                    else
                    {
                        num += (ulong)num2;
                        fileStream.Write(array, 0, num2);
                        if (this.ProgressChanged != null)
                        {
                            // Reports the total and then the bytes written so far, once per chunk,
                            // on the worker thread.
                            this.ProgressChanged(this, contentLength, num);
                        }
                        num2 = responseStream.Read(array, 0, array.Length);
                    }

                }
                // Taken on a cancel and also when a known-length stream ends short. Both cases end
                // as Cancelled, raise Error with the same message, and keep the partial file.
                if (num < contentLength && (stopped || httpWebResponse.ContentLength >= 0))
                {
                    this.state = HttpDownloaderState.Cancelled;
                    stopped = true;
                    this.ReleaseResources();
                    if (this.Error != null)
                    {
                        this.Error(this, "User cancelled download");
                    }
                }
                else
                {
                    fileStream.Flush();
                    // For an unknown length, the received count replaces ulong.MaxValue so
                    // GetTotalBytes reports the real size after completion.
                    if (httpWebResponse.ContentLength < 0)
                    {
                        contentLength = num;
                    }
                    this.state = HttpDownloaderState.Completed;
                    stopped = true;
                    this.ReleaseResources();
                    if (this.Completed != null)
                    {
                        this.Completed(this);
                    }
                }
            }
            catch (Exception ex)
            {
                // Closes the streams and removes the partial file before Error is raised with the
                // exception message.
                this.ReleaseResources();
                stopped = true;
                if (File.Exists(localFileName))
                {
                    File.Delete(localFileName);
                }
                if (this.Error != null)
                {
                    this.Error(this, ex.Message);
                }
            }
        }

        //release resouce
        private void ReleaseResources()
        {
            // Each stream is nulled after closing, so a later call from another exit path does
            // nothing.
            if (fileStream != null)
            {
                fileStream.Close();
                fileStream = null;
            }
            if (responseStream != null)
            {
                responseStream.Close();
                responseStream = null;
            }
        }
    }
}
