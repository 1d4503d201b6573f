/*
 * Checks MySqlDatabase against a database that Config.ini describes; the constructor rewrites that
 * file from TestConfig.MariaDb before each test. The tests cover building the connection string
 * from the DbCenter section, connection tests with right and wrong passwords along with the log
 * entries for failures, and queries that return tables and data sets.
 */
using System.Data;
using ELRETRA.Software.Common.MySql;
using ELRETRA.Software.Common.Tool;
using MySql.Data.MySqlClient;
using Xunit;

namespace ELRETRA.Tests
{
    public class MySqlDatabaseTests
    {
        public MySqlDatabaseTests()
        {
            TestConfig.WriteConfigIni(TestConfig.MariaDb);
        }

        [Fact]
        public void GetConnectStringIniReadsDbCenterSection()
        {
            // The default configuration sets no port, so Port is absent; once the section sets
            // Port, it appears after Initial Catalog, and the DES-encrypted Pwd comes back
            // decrypted.
            Assert.Equal("Data Source=127.0.0.1;Initial Catalog=elretra_test;User ID=elretra;Password=mysql;", MySqlDatabase.GetConnectStringIni());

            TestConfig.WriteConfigIni("[DbCenter]\nServer=db\nPort=3307\nDatabase=cat\nUser=u\nPwd=" + Security.EncryptDES("secret", "YOUR_DES_KEY") + "\n");
            Assert.Equal("Data Source=db;Initial Catalog=cat;Port=3307;User ID=u;Password=secret;", MySqlDatabase.GetConnectStringIni());
        }

        [Fact]
        public void TestConnectDBFailsAndLogsOnWrongPassword()
        {
            string good = MySqlDatabase.GetConnectStringIni();
            Assert.True(MySqlDatabase.TestConnectDB(good));

            // An encrypted Pwd of mysql still connects, so the stored password is decrypted before
            // use.
            TestConfig.WriteConfigIni(TestConfig.MariaDb.Replace("Pwd=", "Pwd=" + Security.EncryptDES("mysql", "YOUR_DES_KEY")));
            Assert.True(MySqlDatabase.TestConnectDB(MySqlDatabase.GetConnectStringIni()));

            // the string given is tested, not the one that Config.ini names
            long logLength = TestConfig.LogLength();
            // A failed connection answers false and logs a MySqlException; only the log text
            // written after logLength is searched.
            Assert.False(MySqlDatabase.TestConnectDB(good.Replace("Password=mysql", "Password=wrong")));
            Assert.Contains("MySqlException", TestConfig.LogSince(logLength));
            TestConfig.WriteConfigIni(TestConfig.MariaDb.Replace("Pwd=", "Pwd=" + Security.EncryptDES("wrong", "YOUR_DES_KEY")));
            Assert.True(MySqlDatabase.TestConnectDB(good));
        }

        [Fact]
        public void QueriesReadRowsAndThrowOnError()
        {
            // A single call runs all three setup statements, and its returned table is not used.
            MySqlDatabase.ExeSQLdtTrans("drop table if exists mysql_rows; create table mysql_rows (id int, name varchar(20)); insert into mysql_rows values (1, 'a'), (2, 'b')");

            DataTable table = MySqlDatabase.ExeSQLdtTrans("select id, name from mysql_rows order by id");
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("b", table.Rows[1]["name"]);
            Assert.Throws<MySqlException>(() => MySqlDatabase.ExeSQLdtTrans("select * from no_such_table"));
            // Two selects in one batch come back as two tables in order, so the second table holds
            // only the row with id 1.
            DataSet dataSet = MySqlDatabase.GetDataSet("select * from mysql_rows; select name from mysql_rows where id = 1");
            Assert.Equal(2, dataSet.Tables.Count);
            Assert.Equal("a", dataSet.Tables[1].Rows[0]["name"]);
        }
    }
}
