/*
 * Appends a timestamped line to Log.txt in the program's startup folder. The static lock keeps
 * threads of this process from interleaving their writes, but it does not hold off other
 * processes.
 */
using System;
using System.IO;

namespace ELRETRA.Software.Common.Tool
{
    /// <summary>
    /// 文本日志, Log.txt beside the program
    /// </summary>
    public class LogTool
    {
        private static readonly object m_Lock = new object();

        public static void WriteTxtLog(string text)
        {
            string path = Path.Combine(System.Windows.Forms.Application.StartupPath, "Log.txt");
            lock (m_Lock)
            {
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
            }
        }
    }
}
