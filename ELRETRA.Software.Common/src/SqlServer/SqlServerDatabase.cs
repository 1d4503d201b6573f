/*
 * Wraps SQL Server access for static callers: it builds connection strings, either from arguments
 * or from a Config.ini file next to the executable, and runs SQL text or stored procedures. Every
 * query and command method first calls GetConnectStringIni, so the INI file is read again on each
 * call. Each of these methods opens its own connection and closes it before returning, so no
 * connection or transaction outlives a call. Some variants wrap the work in a ReadUncommitted
 * transaction that commits on success and rolls back on a SqlException before rethrowing it. The
 * only shared state is the static command timeout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using ELRETRA.Software.Common.Tool;
using System.Windows.Forms;
using System.Net;

namespace ELRETRA.Software.Common.SqlServer
{
    public class SqlServerDatabase
    {
        /// <summary>
        /// Command timeout in seconds, shared process-wide because it is public and static. 172800
        /// seconds is 48 hours. Only OperatetTransData, both ExecuteSqlTran overloads and
        /// ExecuteProdNonQuery apply it; the other methods keep the SqlCommand default of 30
        /// seconds.
        /// </summary>
        public static int _CommandTimeOut;
        /// <summary>
        /// Runs once, before the class is first used, so the 48-hour value is in place before any
        /// method reads it unless a caller overwrites the field afterwards.
        /// </summary>
        static SqlServerDatabase()
        {
            _CommandTimeOut = 172800;
        }
        /// <summary>
        /// SQLServer数据库连接
        /// </summary>
        /// <param name="ServerName"></param>
        /// <param name="ServerPort"></param>
        /// <param name="DbName"></param>
        /// <param name="DbUser"></param>
        /// <param name="DbPass"></param>
        /// <param name="AppId"></param>
        /// <returns></returns>
        public static string GetConnectString(string ServerName, string ServerPort, string DbName, string DbUser, string DbPass, string AppId)
        {
            // Builds a connection string from explicit arguments. Unlike GetConnectStringIni, it
            // adds the local host name as Workstation ID and AppId as Application Name. Any null
            // argument among the trimmed ones throws NullReferenceException.
            string connectstr = string.Empty;
            // The port is left out only when it trims to exactly "1433", the SQL Server default. A
            // value such as "01433" or an empty string takes the else branch and is appended as
            // written.
            if (ServerPort.Trim().Equals("1433"))
            {
                // Every other value is trimmed, but AppId is inserted as given, so surrounding
                // spaces stay part of the application name.
                connectstr = "Data Source=" + ServerName.Trim()
                + ";Initial Catalog=" + DbName.Trim()
                + ";User ID=" + DbUser.Trim()
                + ";Password=" + DbPass.Trim()
                + ";Workstation ID=" + Dns.GetHostName().Trim() + ";Application Name=" + AppId;
            }
            else
            {
                // The port follows the server after a comma. For example, ServerName "db01" with
                // ServerPort " 1500 " gives "Data Source=db01,1500;...".
                connectstr = "Data Source=" + ServerName.Trim()
                + "," + ServerPort.Trim()
                + ";Initial Catalog=" + DbName.Trim()
                + ";User ID=" + DbUser.Trim()
                + ";Password=" + DbPass.Trim()
                + ";Workstation ID=" + Dns.GetHostName().Trim() + ";Application Name=" + AppId;
            }
            return connectstr;
        }

        /// <summary>
        /// Reads the [DataBase] section of Config.ini and returns a connection string with no
        /// Workstation ID or Application Name. Only the port is trimmed, so spaces around the
        /// server, database or user values pass into the string.
        /// </summary>
        public static string GetConnectStringIni()
        {
            string connectstr = "";
            // Application.StartupPath is the folder of the running executable, so the INI file is
            // looked up there and not in the current working directory.
            string path = System.Windows.Forms.Application.StartupPath + "\\Config.ini";
            ELRETRA.Software.Common.Tool.IniFile ini = new ELRETRA.Software.Common.Tool.IniFile(path);
            string server = ini.ReadString("DataBase", "Server", "");
            // If the Port key is absent, it defaults to "1433". The string then still gets ",1433"
            // appended, because the test below checks for an empty value and not for the default
            // port.
            string port = ini.ReadString("DataBase", "Port", "1433");
            string database = ini.ReadString("DataBase", "Database", "");
            string user = ini.ReadString("DataBase", "User", "");
            string passwd = ini.ReadString("DataBase", "Pwd", "");
            // An empty or missing Pwd entry gives the password "sa". Any other stored value is
            // passed through Security.DecryptDES with a fixed key, so the INI must hold the
            // encrypted form.
            if (string.IsNullOrEmpty(passwd))
            {
                passwd = "sa";
            }
            else
            {
                passwd = ELRETRA.Software.Common.Tool.Security.DecryptDES(passwd, "YOUR_DES_KEY");
            }

            // A port is omitted only when the entry is present but blank. For example, Server
            // "db01" with no Port key gives "Data Source=db01,1433;...", while "Port=" gives "Data
            // Source=db01;...".
            if (port.Trim().Equals(""))
            {
                connectstr = "Data Source=" + server + ";Initial Catalog=" + database + ";User ID=" + user + ";Password=" + passwd + ";";
            }
            else
            {
                connectstr = "Data Source=" + server + "," + port.Trim() + ";Initial Catalog=" + database + ";User ID=" + user + ";Password=" + passwd + ";";
            }
            return connectstr;
        }

        /// <summary>
        /// 连接数据库测试
        /// </summary>
        /// <returns></returns>
        public static bool TestConnectDB()
        {
            // Builds the connection string from the INI file and tries to open a connection. Any
            // exception is written to the text log and turns into false, including one from a
            // malformed string or a failure while reading the file. The finally Close runs before
            // the using block disposes the connection, and Close is harmless on a connection that
            // never opened.
            using (SqlConnection conn = new SqlConnection())
            {
                try
                {
                    conn.ConnectionString = GetConnectStringIni();
                    conn.Open();
                    return true;
                }
                catch (Exception ex)
                {
                    LogTool.WriteTxtLog(ex.ToString());
                    return false;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// 连接数据库测试
        /// </summary>
        /// <returns></returns>
        public static bool TestConnectDB(string constr)
        {
            // Works like the overload above but with a caller-supplied string. A malformed string
            // already throws when ConnectionString is assigned, which is inside the try, so it
            // also gives false.
            using (SqlConnection conn = new SqlConnection())
            {
                try
                {
                    conn.ConnectionString = constr;
                    conn.Open();
                    return true;
                }
                catch (Exception ex)
                {
                    LogTool.WriteTxtLog(ex.ToString());
                    return false;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// 调用select 和Insert 操作时 增加ReadUncommitted
        /// </summary>
        /// <param name="strsql"></param>
        public static void OperatetTransData(string strsql)
        {
            // Runs one non-query statement inside a ReadUncommitted transaction. The statement's
            // changes become visible only once Commit succeeds.
            string connectionstr = GetConnectStringIni();
            using (SqlConnection conn = new SqlConnection(connectionstr))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(strsql, conn);
                // While a local transaction is pending, SqlClient rejects a command on that
                // connection unless the command carries the transaction. So the transaction must
                // be assigned to cmd before it executes.
                SqlTransaction transcation = conn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
                cmd.Transaction = transcation;
                cmd.CommandTimeout = _CommandTimeOut;
                try
                {
                    cmd.ExecuteNonQuery();
                    transcation.Commit();
                }
                catch (SqlException ex)
                {
                    // Only a SqlException triggers the explicit rollback. Any other exception
                    // skips it, and the uncommitted transaction ends when the connection is
                    // disposed.
                    transcation.Rollback();
                    throw ex;
                }
                finally
                {
                    cmd.Dispose();
                    transcation.Dispose();
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// 执行单个语句 ReadUncommitted
        /// </summary>
        /// <param name="strsql"></param>
        public static void ExecuteSqlTran(string strsql)
        {
            // Same flow as OperatetTransData, but uses ExecuteScalar. The scalar result is
            // discarded, so the only effect of the call is whatever the statement itself changes.
            string connectionstr = GetConnectStringIni();
            using (SqlConnection conn = new SqlConnection(connectionstr))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(strsql, conn);
                SqlTransaction transcation = conn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
                cmd.Transaction = transcation;
                cmd.CommandTimeout = _CommandTimeOut;
                try
                {
                    cmd.ExecuteScalar();
                    transcation.Commit();
                }
                catch (SqlException ex)
                {
                    transcation.Rollback();
                    throw ex;
                }
                finally
                {
                    cmd.Dispose();
                    transcation.Dispose();
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// 执行多条语句
        /// </summary>
        /// <param name="sqlstringlist">多条SQL语句的集合</param>
        public static void ExecuteSqlTran(List<string> sqlstringlist)
        {
            // Runs every statement on one command and one transaction. A SqlException in any
            // statement therefore rolls back the statements that already ran, and the list is
            // applied all or nothing.
            string connectionstr = GetConnectStringIni();
            using (SqlConnection conn = new SqlConnection(connectionstr))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                SqlTransaction transcation = conn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
                cmd.Transaction = transcation;
                cmd.CommandTimeout = _CommandTimeOut;
                try
                {
                    for (int i = 0; i < sqlstringlist.Count; i++)
                    {
                        string sqlstring = sqlstringlist[i];
                        // Entries whose trimmed length is 0 or 1, such as "" or ";", are skipped.
                        // A two-character string such as "GO" is sent to the server.
                        if (sqlstring.Trim().Length > 1)
                        {
                            cmd.CommandText = sqlstring;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // Commit is reached only after the whole loop. An empty list opens and commits
                    // an empty transaction.
                    transcation.Commit();
                }
                catch (SqlException ex)
                {
                    transcation.Rollback();
                    throw ex;
                }
                finally
                {
                    cmd.Dispose();
                    transcation.Dispose();
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// 获取对应存储的数据,返回dataset
        /// </summary>
        /// <param name="procedureName"></param>
        /// <param name="collection"></param>
        public static DataSet ExecuteProcedureTransDataSet(string procedureName, ICollection<SqlParameter> collection)
        {
            // Calls a stored procedure inside a ReadUncommitted transaction and fills a DataSet
            // with one table per result set, named Table, Table1 and so on. It does not apply
            // _CommandTimeOut.
            string connectionstr = GetConnectStringIni();
            using (SqlConnection conn = new SqlConnection(connectionstr))
            {
                //打开连接
                conn.Open();
                //创建返回对象
                DataSet ds = new DataSet();
                //创建执行语句对象
                SqlDataAdapter sda = new SqlDataAdapter(procedureName, conn);
                //开启事务
                SqlTransaction transcation = conn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
                //设置执行参数
                if (collection != null && collection.Count > 0)
                {
                    sda.SelectCommand.CommandType = CommandType.StoredProcedure;
                    sda.SelectCommand.Transaction = transcation;
                    // AddRange puts the caller's own SqlParameter objects into this command's
                    // collection. The same instances cannot be added to another command while they
                    // stay in this one.
                    sda.SelectCommand.Parameters.AddRange(collection.ToArray());
                }
                else
                {
                    sda.SelectCommand.CommandType = CommandType.StoredProcedure;
                    sda.SelectCommand.Transaction = transcation;
                }
                try
                {
                    //返回数据集
                    sda.Fill(ds);
                    // The filled DataSet is disconnected from the connection, so closing the
                    // connection in finally leaves the returned data intact.
                    transcation.Commit();
                    return ds;
                }
                catch (SqlException ex)
                {
                    transcation.Rollback();
                    throw ex;
                }
                finally
                {
                    sda.Dispose();
                    transcation.Dispose();
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// 执行存储过程，返回的操作是否成功
        /// </summary>
        /// <param name="procedureName"></param>
        /// <param name="collection"></param>
        public static bool ExecuteProductNonQuery(string procedureName, ICollection<SqlParameter> collection)
        {
            //返回操作状况
            int result = -1;
            // Runs a stored procedure in a ReadUncommitted transaction and returns true only when
            // the affected-row count is above zero. A procedure that changes no rows, or that runs
            // with SET NOCOUNT ON, reports 0 or -1 and so yields false even though it committed.
            string connectionstr = GetConnectStringIni();
            using (SqlConnection conn = new SqlConnection(connectionstr))
            {
                //打开连接
                conn.Open();
                //创建执行语句对象
                SqlCommand cmd = new SqlCommand(procedureName, conn);
                //开启事务
                SqlTransaction transcation = conn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
                if (collection != null && collection.Count > 0)
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Transaction = transcation;
                    cmd.Parameters.AddRange(collection.ToArray());
                }
                else
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Transaction = transcation;
                }

                try
                {
                    result = cmd.ExecuteNonQuery();
                    transcation.Commit();
                    return result > 0;
                }
                catch (SqlException ex)
                {
                    transcation.Rollback();
                    throw ex;
                }
                finally
                {
                    cmd.Dispose();
                    transcation.Dispose();
                    conn.Close();
                }
            }
        }

        /*操作事务中执行select语句返回DataTable*/
        public static DataTable ExeSQLdtTrans(string strsql)
        {
            // Runs SQL text in a ReadUncommitted transaction and fills a single DataTable. Filling
            // a DataTable takes only the first result set, so later result sets of a batch are
            // dropped.
            string connectionstr = GetConnectStringIni();
            using (SqlConnection conn = new SqlConnection(connectionstr))
            {
                //打开连接
                conn.Open();
                //创建执行语句对象
                SqlCommand cmd = new SqlCommand(strsql, conn);
                SqlTransaction transcation = conn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
                cmd.Transaction = transcation;
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                SqlCommandBuilder cb = new SqlCommandBuilder(sda);
                try
                {
                    //返回DataTable
                    DataTable dt = new DataTable();
                    sda.Fill(dt);
                    transcation.Commit();
                    return dt;
                }
                catch (SqlException ex)
                {
                    transcation.Rollback();
                    throw ex;
                }
                finally
                {
                    //关闭资料
                    sda.Dispose();
                    cb.Dispose();
                    cmd.Dispose();
                    transcation.Dispose();
                    conn.Close();
                }
            }
        }

        /*操作事务中执行select语句返回DataSet*/
        public static DataSet ExeSQLdsTrans(string strsql)
        {
            // Same as ExeSQLdtTrans, but fills a DataSet, so each result set of the batch becomes
            // its own table.
            string connectionstr = GetConnectStringIni();
            using (SqlConnection conn = new SqlConnection(connectionstr))
            {
                //打开连接
                conn.Open();
                //创建执行语句对象
                SqlCommand cmd = new SqlCommand(strsql, conn);
                SqlTransaction transcation = conn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
                cmd.Transaction = transcation;
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                SqlCommandBuilder cb = new SqlCommandBuilder(sda);
                try
                {
                    //返回数据集
                    DataSet ds = new DataSet();
                    sda.Fill(ds);
                    transcation.Commit();
                    return ds;
                }
                catch (SqlException ex)
                {
                    transcation.Rollback();
                    throw ex;
                }
                finally
                {
                    //关闭资料
                    cmd.Dispose();
                    sda.Dispose();
                    cb.Dispose();
                    transcation.Dispose();
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Unlike ExecuteProductNonQuery, this runs with no explicit transaction and applies
        /// _CommandTimeOut. The procedure's statements then commit as the server runs them. The
        /// return value follows the same rule: true only for a positive affected-row count.
        /// </summary>
        public static bool ExecuteProdNonQuery(string procedureName, ICollection<SqlParameter> collection)
        {
            //返回状况
            int result = -1;
            string connectionstr = GetConnectStringIni();
            using (SqlConnection conn = new SqlConnection(connectionstr))
            {
                //打开连接
                conn.Open();
                //创建执行语句对象
                SqlCommand cmd = new SqlCommand(procedureName, conn);
                cmd.CommandTimeout = _CommandTimeOut;
                // The command type is set before the parameter check, so the name is treated as a
                // procedure even when there are no parameters.
                cmd.CommandType = CommandType.StoredProcedure;
                if (collection != null && collection.Count > 0)
                {
                    cmd.Parameters.AddRange(collection.ToArray());
                }
                try
                {
                    result = cmd.ExecuteNonQuery();
                    return result > 0;
                }
                catch (SqlException ex)
                {
                    throw ex;
                }
                finally
                {
                    cmd.Dispose();
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// 获取对象创建DataSet
        /// </summary>
        /// <param name="procedureName"></param>
        /// <param name="collection"></param>
        public static DataSet ExecuteProcedureDataSet(string procedureName, ICollection<SqlParameter> collection)
        {
            // Fills a DataSet from a stored procedure with no explicit transaction and with the
            // default command timeout.
            string connectionstr = GetConnectStringIni();
            using (SqlConnection conn = new SqlConnection(connectionstr))
            {
                //打开连接
                conn.Open();
                //创建执行语句对象
                SqlDataAdapter sda = new SqlDataAdapter(procedureName, conn);
                //设置执行参数
                if (collection != null && collection.Count > 0)
                {
                    // The command is switched to StoredProcedure only when parameters are given.
                    // With a null or empty collection it stays a Text command, and procedureName
                    // is sent to the server as a plain batch.
                    sda.SelectCommand.CommandType = CommandType.StoredProcedure;
                    sda.SelectCommand.Parameters.AddRange(collection.ToArray());
                }
                try
                {
                    //返回数据集
                    DataSet ds = new DataSet();
                    sda.Fill(ds);
                    return ds;
                }
                catch (SqlException ex)
                {
                    throw ex;
                }
                finally
                {
                    sda.Dispose();
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Executes one statement with no explicit transaction, so the server commits it on its
        /// own. The affected-row count is not returned.
        /// </summary>
        public static void OperateData(string strsql)
        {
            string connectionstr = GetConnectStringIni();
            using (SqlConnection conn = new SqlConnection(connectionstr))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(strsql, conn);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (SqlException ex)
                {
                    throw ex;
                }
                finally
                {
                    cmd.Dispose();
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Fills a DataTable from SQL text without a transaction. Only the first result set is
        /// kept, and the default timeout applies.
        /// </summary>
        public static DataTable ExeSQLdt(string strsql)
        {
            string connectionstr = GetConnectStringIni();
            using (SqlConnection conn = new SqlConnection(connectionstr))
            {
                conn.Open();
                SqlDataAdapter sda = new SqlDataAdapter(strsql, conn);

                try
                {
                    DataTable dt = new DataTable();
                    sda.Fill(dt);
                    return dt;
                }
                catch (SqlException ex)
                {
                    throw ex;
                }
                finally
                {
                    sda.Dispose();
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// 是否有记录
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static bool IsRead(string sql)
        {
            // Returns true when the query yields at least one row. Only the first row is read, so
            // callers get an existence check and no data.
            string connectionstr = GetConnectStringIni();
            using (SqlConnection conn = new SqlConnection(connectionstr))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(sql, conn);
                // ExecuteReader runs before the try block. An error here propagates without
                // reaching the finally, and the using block still disposes the connection.
                SqlDataReader sdr = cmd.ExecuteReader();

                try
                {
                    if (sdr.Read())
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (SqlException ex)
                {
                    throw ex;
                }
                finally
                {
                    sdr.Close();
                    cmd.Dispose();
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// 获得DataSet
        /// </summary>
        /// <param name="selectsql"></param>
        /// <returns></returns>
        public static DataSet GetDataSet(string selectsql)
        {
            // Same as ExeSQLdt, but keeps every result set as a separate table in the returned
            // DataSet.
            string connectionstr = GetConnectStringIni();
            using (SqlConnection conn = new SqlConnection(connectionstr))
            {
                conn.Open();
                SqlDataAdapter da = new SqlDataAdapter(selectsql, conn);
                try
                {
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    return ds;
                }
                catch (SqlException ex)
                {
                    throw ex;
                }
                finally
                {
                    da.Dispose();
                    conn.Close();
                }
            }
        }
    }
}
