// Stand-in for ESBasic (served by no registry): the loggers the client writes its errors to.
using System;
using System.IO;

namespace ESBasic.Loggers
{
    public enum ErrorLevel
    {
        Standard,
        High,
        Fatal,
    }

    public interface IAgileLogger
    {
        void Log(Exception ee, string location, ErrorLevel level);

        void LogSimple(Exception ee, string location, ErrorLevel level);

        void LogWithTime(string msg);
    }

    /// <summary>Appends each entry, with its time, to one text file.</summary>
    public class FileAgileLogger : IAgileLogger
    {
        private readonly string filePath;
        private readonly object locker = new object();

        public FileAgileLogger(string filePath)
        {
            this.filePath = filePath;
        }

        public void Log(Exception ee, string location, ErrorLevel level)
        {
            this.Write(string.Format("{0} [{1}] {2}: {3}", DateTime.Now, level, location, ee));
        }

        public void LogSimple(Exception ee, string location, ErrorLevel level)
        {
            this.Write(string.Format("{0} [{1}] {2}: {3}", DateTime.Now, level, location, ee.Message));
        }

        public void LogWithTime(string msg)
        {
            this.Write(string.Format("{0} {1}", DateTime.Now, msg));
        }

        private void Write(string line)
        {
            lock (this.locker)
            {
                string dir = Path.GetDirectoryName(this.filePath);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.AppendAllText(this.filePath, line + Environment.NewLine);
            }
        }
    }

    /// <summary>Writes nothing.</summary>
    public class EmptyAgileLogger : IAgileLogger
    {
        public void Log(Exception ee, string location, ErrorLevel level) { }

        public void LogSimple(Exception ee, string location, ErrorLevel level) { }

        public void LogWithTime(string msg) { }
    }
}
