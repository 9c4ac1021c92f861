/*
 * Appends one tab-separated line per call to the file: local time, status and message. The lock
 * serialises writes only among threads that share this one instance.
 */
using System;
using System.IO;

namespace privolio.UpdateSystem
{
    /// <summary>
    /// Dopisuje linie dziennika (czas, status, wiadomość) do pliku
    /// </summary>
    public class PlainLogger
    {
        private readonly string path;

        public PlainLogger(string path)
        {
            this.path = path;
        }

        public void WriteLog(LogStatus status, string message)
        {
            lock (this)
            {
                File.AppendAllText(path, string.Format("{0}\t{1}\t{2}{3}", DateTime.Now, status, message, Environment.NewLine));
            }
        }
    }
}
