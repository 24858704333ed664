using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

namespace PelraVio
{
    /// <summary>
    /// File helpers on full paths. Save files are written encrypted with Sec, as the loaders read
    /// them back through Server.DownloadFileWithDecryptToString.
    /// </summary>
    public static class FS
    {
        private static readonly object saveLock = new object();

        public static bool HasFile(string path)
        {
            return File.Exists(path);
        }

        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public static void CreateDirectoryIfMissing(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Full paths of the files in dir, as Directory.GetFiles gives them; none if dir is missing.
        /// </summary>
        public static string[] GetSaveFilesPath(string dir)
        {
            if (!Directory.Exists(dir))
            {
                return new string[0];
            }
            return Directory.GetFiles(dir);
        }

        /// <summary>
        /// Encrypts on the caller's thread, writes on a new one; writes run one at a time.
        /// </summary>
        public static void SaveFileWithThread(string path, string text)
        {
            byte[] bytes = Sec.encryptToBytes(text);
            Thread thread = new Thread(() =>
            {
                try
                {
                    lock (saveLock)
                    {
                        File.WriteAllBytes(path, bytes);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            });
            thread.Start();
        }

        public static void SaveTextFile(string path, string text, bool append)
        {
            if (append)
            {
                File.AppendAllText(path, text);
            }
            else
            {
                File.WriteAllText(path, text);
            }
        }

        /// <summary>
        /// Takes the log file's records (one a line): the first 50 go to errorLogs (null if there
        /// are none), the rest to after50Lines, one record a line, for saving back once the first
        /// ones are sent. The file is deleted, so what is saved back replaces it.
        /// </summary>
        public static void GetLoggingString(string path, out string[] errorLogs, out string after50Lines)
        {
            errorLogs = null;
            after50Lines = string.Empty;
            if (!File.Exists(path))
            {
                return;
            }
            List<string> lines = new List<string>();
            foreach (string line in File.ReadAllLines(path))
            {
                if (!string.IsNullOrEmpty(line))
                {
                    lines.Add(line);
                }
            }
            File.Delete(path);

            int count = System.Math.Min(50, lines.Count);
            if (count > 0)
            {
                errorLogs = lines.GetRange(0, count).ToArray();
            }
            for (int i = count; i < lines.Count; i++)
            {
                after50Lines += lines[i] + "\n";
            }
        }

        public static byte[] LoadByteArrayFile(string path)
        {
            return File.ReadAllBytes(path);
        }

        public static void SaveByteArrayFile(string path, byte[] data)
        {
            File.WriteAllBytes(path, data);
        }
    }
}
