using System.IO;
using System.Windows.Forms;
using Xunit;

// Config.ini and Log.txt beside the test program are shared by every test
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ELRETRA.Tests
{
    static class TestConfig
    {
        // the SQL Server stand-in and MariaDB that test.sh starts
        public const string StandIn = "[DataBase]\nServer=127.0.0.1\nPort=1433\nDatabase=ELRETRA\nUser=sa\nPwd=\n";
        public const string MariaDb = "[DbCenter]\nServer=127.0.0.1\nPort=3306\nDatabase=elretra_test\nUser=elretra\nPwd=\n";

        public static void WriteConfigIni(string text)
        {
            File.WriteAllText(Path.Combine(Application.StartupPath, "Config.ini"), text);
        }

        public static string LogPath
        {
            get { return Path.Combine(Application.StartupPath, "Log.txt"); }
        }

        public static long LogLength()
        {
            return File.Exists(LogPath) ? new FileInfo(LogPath).Length : 0;
        }

        public static string LogSince(long length)
        {
            return File.ReadAllText(LogPath).Substring((int)length);
        }
    }
}
