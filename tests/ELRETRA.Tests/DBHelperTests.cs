using System;
using System.Data;
using System.Data.OracleClient;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using ELRETRA.Software.Common.DataAccess;
using ELRETRA.Software.Common.SqlServer;
using Xunit;

namespace ELRETRA.Tests
{
    public class DBHelperTests
    {
        [Fact]
        public void DefaultProviderIsSqlServer()
        {
            // The test configuration must select SqlServer, which goes with the "@" parameter
            // prefix and square-bracket quoting of keywords.
            Assert.Equal(DatabaseTypes.SqlServer, DBHelper.DatabaseType);
            Assert.Equal("@", DBHelper.ParameterPrefix);
            Assert.Equal("[Order]", DBHelper.WrapKeyWord("Order"));
        }

        [Fact]
        public void CheckDBNullMapsByTypeAndConvertToIntGivesZero()
        {
            Assert.Equal(string.Empty, DBHelper.CheckDBNull(DBNull.Value, DbType.String));
            // Only the type is checked here; the DateTime value that DBNull maps to is not.
            Assert.IsType<DateTime>(DBHelper.CheckDBNull(DBNull.Value, DbType.DateTime));
            Assert.Equal(0, DBHelper.CheckDBNull(DBNull.Value, DbType.Decimal));
            // A value that is not DBNull comes back unchanged, even when it does not match the
            // given DbType.
            Assert.Equal("x", DBHelper.CheckDBNull("x", DbType.Int32));
            Assert.Equal(0, DBHelper.ConvertToInt(null));
            Assert.Equal(0, DBHelper.ConvertToInt(DBNull.Value));
            Assert.Equal(12, DBHelper.ConvertToInt("12"));
        }

        [Fact]
        public void ReadConnectionStringDecodesBase64Setting()
        {
            // Mono's ConfigurationManager can't reload a config file, so the test's own config file
            // is read in an AppDomain of its own
            string configFile = Path.Combine(Path.GetTempPath(), "ELRETRA.Tests.ReadConnectionString.config");
            // The setting holds the Base64 of UTF-8 text, and the expected result is the decoded
            // text.
            string value = Convert.ToBase64String(Encoding.UTF8.GetBytes("Data Source=db;"));
            File.WriteAllText(configFile, "<configuration><appSettings><add key=\"TestConnection\" value=\"" + value + "\" /></appSettings></configuration>");
            // ApplicationBase points to the test folder so that the new domain can load the test
            // and library assemblies. ConfigurationFile makes the temporary file that domain's app
            // config.
            AppDomain domain = AppDomain.CreateDomain("config", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configFile });
            domain.DoCallBack(ReadConnectionStrings);
            // The "|" separates the two reads: the decoded string comes first, and a missing key
            // must give an empty string, so the whole reads "Data Source=db;|".
            Assert.Equal("Data Source=db;|", domain.GetData("result"));
            AppDomain.Unload(domain);
        }

        /// <summary>
        /// This runs inside the other domain. Being static, it needs no instance of the test class
        /// to cross between the domains.
        /// </summary>
        private static void ReadConnectionStrings()
        {
            AppDomain.CurrentDomain.SetData("result", DBHelper.ReadConnectionString("TestConnection") + "|" + DBHelper.ReadConnectionString("NoSuchKey"));
        }

        [Fact]
        public void OracleProviderUsesColonAndNVarChar()
        {
            AdoHelper oracle = AdoHelper.CreateHelper(DatabaseTypes.Oracle);
            Assert.Equal(":", oracle.GetParameterPrefix());
            Assert.Equal("\"Order\"", oracle.WrapKeyWord("Order"));

            OracleParameter text = (OracleParameter)oracle.CreateParameter("Name", "abc");
            OracleParameter empty = (OracleParameter)oracle.CreateParameter("Name", "");
            OracleParameter number = (OracleParameter)oracle.CreateParameter("Id", 5);
            // The ":" prefix is added to the bare name that was passed in.
            Assert.Equal(":Name", text.ParameterName);
            Assert.Equal(OracleType.NVarChar, text.OracleType);
            // Size follows the string's length: "abc" gives 3, while the empty string gives 1
            // rather than 0.
            Assert.Equal(3, text.Size);
            Assert.Equal(1, empty.Size);
            Assert.Equal(OracleType.Int32, number.OracleType);
        }

        [Fact]
        public void ExecutesOnOwnConnection()
        {
            string connectionString = SqlServerDatabase.GetConnectString("127.0.0.1", "1433", "ELRETRA", "sa", "sa", "tests");
            IDbConnection connection = DBHelper.GetConnection(connectionString);
            // Two statements are sent in one batch, and the connection is passed in unopened.
            DBHelper.ExecuteNonQuery(connection, CommandType.Text, "drop table if exists dbh_own; create table dbh_own (id int, name nvarchar(20))");
            string insert = "insert into dbh_own (id, name) values (@id, @name)";
            DBHelper.ExecuteNonQuery(connection, CommandType.Text, insert, DBHelper.CreateParameter("id", 1), DBHelper.CreateParameter("name", "a"));
            // The null value must be stored as NULL; the count below expects exactly one such row.
            DBHelper.ExecuteNonQuery(connection, CommandType.Text, insert, DBHelper.CreateParameter("id", 2), DBHelper.CreateParameter("name", null));

            Assert.Equal(1, DBHelper.ExecuteScalar(connection, CommandType.Text, "select count(1) from dbh_own where name is null"));
            using (IDataReader reader = DBHelper.ExecuteReader(connection, CommandType.Text, "select id, name from dbh_own order by id"))
            {
                Assert.True(reader.Read());
                Assert.Equal("a", reader["name"]);
                Assert.True(reader.Read());
                Assert.False(reader.Read());
            }

            // The connection is closed again once the reader is disposed. This shows that
            // ExecuteReader opened the unopened connection itself and that closing the reader
            // closed it.
            Assert.Equal(ConnectionState.Closed, connection.State);
            DataSet dataSet = DBHelper.ExecuteDataset(connection, CommandType.Text, "select * from dbh_own");
            Assert.Equal(2, dataSet.Tables[0].Rows.Count);

            // a procedure's return value arrives when its reader closes
            DBHelper.ExecuteNonQuery(connection, CommandType.Text, "create procedure dbh_rows as select id from dbh_own");
            IDataParameter status = DBHelper.CreateParameter("status", null);
            status.Direction = ParameterDirection.ReturnValue;
            using (IDataReader reader = DBHelper.ExecuteReader(connection, CommandType.StoredProcedure, "dbh_rows", status))
            {
                Assert.True(reader.Read());
            }

            // The return status must be 0 once the reader has been disposed.
            Assert.Equal(0, status.Value);

            // a caller's own connection, before any other member of DBHelper runs
            AppDomain domain = AppDomain.CreateDomain("first use", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            domain.DoCallBack(CountOnOwnSqlConnection);
            // The count comes from the two rows inserted above, and it must arrive boxed as an int
            // to equal 2.
            Assert.Equal(2, domain.GetData("result"));
            AppDomain.Unload(domain);
        }

        private static void CountOnOwnSqlConnection()
        {
            // This is a plain SqlConnection rather than one from GetConnection, handed to DBHelper
            // before anything in this domain has set up DBHelper's statics.
            SqlConnection connection = new SqlConnection(SqlServerDatabase.GetConnectString("127.0.0.1", "1433", "ELRETRA", "sa", "sa", "tests"));
            AppDomain.CurrentDomain.SetData("result", DBHelper.ExecuteScalar(connection, CommandType.Text, "select count(1) from dbh_own"));
        }

        [Fact]
        public void ExecutesInCallersTransaction()
        {
            IDbConnection connection = DBHelper.GetConnection(SqlServerDatabase.GetConnectString("127.0.0.1", "1433", "ELRETRA", "sa", "sa", "tests"));
            DBHelper.ExecuteNonQuery(connection, CommandType.Text, "drop table if exists dbh_trans; create table dbh_trans (id int)");
            // The caller opens the connection itself, since BeginTransaction needs an open
            // connection, and it stays open across both passes.
            connection.Open();
            // The first pass inserts 1 and rolls it back, and the second inserts 2 and commits.
            // Each pass therefore sees exactly one row, and the final sum is 2; it would be 3 if
            // the rollback had not taken effect.
            foreach (bool commit in new[] { false, true })
            {
                IDbTransaction trans = connection.BeginTransaction();
                DBHelper.ExecuteNonQuery(trans, CommandType.Text, "insert into dbh_trans (id) values (@id)", DBHelper.CreateParameter("id", commit ? 2 : 1));
                // A count of 1 inside the transaction shows that the call runs in the caller's
                // transaction and sees its uncommitted insert.
                Assert.Equal(1, DBHelper.ExecuteScalar(trans, CommandType.Text, "select count(1) from dbh_trans"));
                Assert.Equal(1, DBHelper.ExecuteDataset(trans, CommandType.Text, "select id from dbh_trans").Tables[0].Rows.Count);
                using (IDataReader reader = DBHelper.ExecuteReader(trans, CommandType.Text, "select id from dbh_trans"))
                {
                    Assert.True(reader.Read());
                }

                if (commit)
                {
                    trans.Commit();
                }
                else
                {
                    trans.Rollback();
                }
            }

            Assert.Equal(2, DBHelper.ExecuteScalar(connection, CommandType.Text, "select sum(id) from dbh_trans"));
            // The caller opened this connection, so the caller closes it.
            connection.Close();
        }
    }
}
