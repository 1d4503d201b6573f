/*
 * Checks SqlServerDatabase against a live server: connection strings built from arguments and from
 * the DataBase section of Config.ini, connection tests that log their failures, and the statement,
 * query, transaction and stored procedure helpers. Each test instance first rewrites Config.ini
 * from TestConfig.StandIn, and the tests that change the file afterwards rely on that reset. Each
 * table a test uses is dropped and created again at its start.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using ELRETRA.Software.Common.SqlServer;
using ELRETRA.Software.Common.Tool;
using Xunit;

namespace ELRETRA.Tests
{
    public class SqlServerDatabaseTests
    {
        public SqlServerDatabaseTests()
        {
            TestConfig.WriteConfigIni(TestConfig.StandIn);
        }

        [Fact]
        public void GetConnectStringLeavesOutDefaultPort()
        {
            string host = System.Net.Dns.GetHostName();
            // Arguments are trimmed, port 1433 is left out of Data Source, and the workstation ID
            // is the local host name.
            Assert.Equal("Data Source=db;Initial Catalog=cat;User ID=u;Password=p;Workstation ID=" + host + ";Application Name=app",
                SqlServerDatabase.GetConnectString(" db ", "1433", "cat ", "u", " p", "app"));
            // Any other port follows the server after a comma, as in db,1500.
            Assert.StartsWith("Data Source=db,1500;Initial Catalog=cat;", SqlServerDatabase.GetConnectString("db", " 1500 ", "cat", "u", "p", "app"));
        }

        [Fact]
        public void GetConnectStringIniReadsDataBaseSection()
        {
            TestConfig.WriteConfigIni("[DataBase]\nServer=db\nDatabase=cat\nUser=u\n");
            // With no Port key the port comes out as 1433, and with no Pwd key the password comes
            // out as sa.
            Assert.Equal("Data Source=db,1433;Initial Catalog=cat;User ID=u;Password=sa;", SqlServerDatabase.GetConnectStringIni());

            TestConfig.WriteConfigIni("[DataBase]\nServer=db\nPort=\nDatabase=cat\nUser=u\nPwd=" + Security.EncryptDES("secret", "YOUR_DES_KEY") + "\n");
            // An empty Port leaves the port out entirely, and Pwd is decrypted.
            Assert.Equal("Data Source=db;Initial Catalog=cat;User ID=u;Password=secret;", SqlServerDatabase.GetConnectStringIni());
        }

        [Fact]
        public void TestConnectDBFailsAndLogsOnWrongPassword()
        {
            // The form with no argument tests the connection that Config.ini describes.
            Assert.True(SqlServerDatabase.TestConnectDB());
            Assert.True(SqlServerDatabase.TestConnectDB(SqlServerDatabase.GetConnectStringIni()));

            long logLength = TestConfig.LogLength();
            // Only the password in Config.ini changes, so the next test without arguments fails
            // and logs a SqlException.
            TestConfig.WriteConfigIni(TestConfig.StandIn.Replace("Pwd=", "Pwd=" + Security.EncryptDES("wrong", "YOUR_DES_KEY")));
            Assert.False(SqlServerDatabase.TestConnectDB());
            Assert.Contains("SqlException", TestConfig.LogSince(logLength));
            logLength = TestConfig.LogLength();
            // An explicit connection string with a wrong password fails and logs the same way.
            Assert.False(SqlServerDatabase.TestConnectDB(SqlServerDatabase.GetConnectString("127.0.0.1", "1433", "ELRETRA", "sa", "wrong", "tests")));
            Assert.Contains("SqlException", TestConfig.LogSince(logLength));
        }

        [Fact]
        public void StatementsWriteRowsThatQueriesRead()
        {
            SqlServerDatabase.OperateData("drop table if exists ssd_rows; create table ssd_rows (id int, name nvarchar(20))");
            SqlServerDatabase.OperateData("insert into ssd_rows (id, name) values (1, 'a')");
            // Each write helper adds one row and the list's blank entry adds none, which gives
            // five rows in all.
            SqlServerDatabase.OperatetTransData("insert into ssd_rows (id, name) values (2, 'b')");
            SqlServerDatabase.ExecuteSqlTran("insert into ssd_rows (id, name) values (3, 'c')");
            SqlServerDatabase.ExecuteSqlTran(new List<string> { "insert into ssd_rows (id, name) values (4, 'd')", " ", "insert into ssd_rows (id, name) values (5, 'e')" });

            DataTable table = SqlServerDatabase.ExeSQLdt("select id, name from ssd_rows order by id");
            Assert.Equal(5, table.Rows.Count);
            Assert.Equal("b", table.Rows[1]["name"]);
            Assert.Equal(5, SqlServerDatabase.ExeSQLdtTrans("select * from ssd_rows").Rows.Count);
            Assert.Equal(2, SqlServerDatabase.ExeSQLdsTrans("select * from ssd_rows where id < 3").Tables[0].Rows.Count);
            DataSet dataSet = SqlServerDatabase.GetDataSet("select * from ssd_rows; select name from ssd_rows where id = 4");
            Assert.Equal(2, dataSet.Tables.Count);
            Assert.Equal("d", dataSet.Tables[1].Rows[0]["name"]);
            // IsRead answers true for a query that returns a row and false for one that returns
            // none.
            Assert.True(SqlServerDatabase.IsRead("select * from ssd_rows where id = 1"));
            Assert.False(SqlServerDatabase.IsRead("select * from ssd_rows where id = 9"));
        }

        [Fact]
        public void ExecuteSqlTranRollsBackEveryStatementOnError()
        {
            SqlServerDatabase.OperateData("drop table if exists ssd_tran; create table ssd_tran (id int)");
            // The second statement fails and its SqlException reaches the caller, while the first
            // insert is rolled back and the table stays empty.
            Assert.Throws<SqlException>(() => SqlServerDatabase.ExecuteSqlTran(new List<string> { "insert into ssd_tran (id) values (1)", "insert into no_such_table values (2)" }));
            Assert.Equal(0, SqlServerDatabase.ExeSQLdt("select * from ssd_tran").Rows.Count);
        }

        [Fact]
        public void StoredProceduresRunWithParameters()
        {
            SqlServerDatabase.OperateData("drop table if exists ssd_proc; create table ssd_proc (id int, name nvarchar(20))");
            SqlServerDatabase.OperateData("insert into ssd_proc (id, name) values (1, 'a'); insert into ssd_proc (id, name) values (2, 'b')");
            SqlServerDatabase.OperateData("create procedure ssd_get @id int as select name from ssd_proc where id = @id");
            SqlServerDatabase.OperateData("create procedure ssd_all as select name from ssd_proc order by id");
            SqlServerDatabase.OperateData("create procedure ssd_rename @id int, @name nvarchar(20) as update ssd_proc set name = @name where id = @id");

            Assert.Equal("b", SqlServerDatabase.ExecuteProcedureDataSet("ssd_get", new[] { new SqlParameter("@id", 2) }).Tables[0].Rows[0]["name"]);
            Assert.Equal("a", SqlServerDatabase.ExecuteProcedureTransDataSet("ssd_get", new[] { new SqlParameter("@id", 1) }).Tables[0].Rows[0]["name"]);
            // ExecuteProductNonQuery answers whether a row was changed: id 1 exists and gives
            // true, while id 9 matches nothing and gives false.
            Assert.True(SqlServerDatabase.ExecuteProductNonQuery("ssd_rename", new[] { new SqlParameter("@id", 1), new SqlParameter("@name", "x") }));
            Assert.False(SqlServerDatabase.ExecuteProductNonQuery("ssd_rename", new[] { new SqlParameter("@id", 9), new SqlParameter("@name", "x") }));
            Assert.True(SqlServerDatabase.ExecuteProdNonQuery("ssd_rename", new[] { new SqlParameter("@id", 2), new SqlParameter("@name", "y") }));
            // A null parameter array runs the procedure with no parameters.
            DataTable table = SqlServerDatabase.ExecuteProcedureDataSet("ssd_all", null).Tables[0];
            Assert.Equal("x,y", table.Rows[0]["name"] + "," + table.Rows[1]["name"]);
        }
    }
}
