/*
 * Supplies the SqlClient objects that AdoHelper's shared methods run on, using @ as the parameter
 * prefix and square brackets around identifiers. CreateHelper returns this helper for every
 * database type other than Oracle. CreateParameter leaves the parameter's type and size for
 * SqlClient to infer from the value.
 */
namespace ELRETRA.Software.Common.DataAccess
{
    using System.Data;
    using System.Data.SqlClient;
    using global::MySql.Data.MySqlClient;
    using System.Data.OracleClient;
    using ELRETRA.Software.Common.Tool;
    /// <summary>
    /// SqlServer数据库
    /// </summary>
    internal class SqlServer : AdoHelper
    {
        private const string conParameterPrefix = "@";
        /// <summary>
        /// 获取数据库命令
        /// </summary>
        /// <param name="connection">数据库连接对象</param>
        /// <param name="trans">事物</param>
        /// <param name="commandType">命令类型</param>
        /// <param name="commandText">命令内容</param>
        /// <returns>数据库命令</returns>
        internal override IDbCommand CreateCommand(IDbConnection connection, IDbTransaction trans, CommandType commandType, string commandText)
        {
            SqlCommand cmd;
            // The connection must be a SqlConnection and any transaction a SqlTransaction;
            // otherwise the casts throw InvalidCastException. The command is bound to that
            // connection and, when given, to that transaction.
            cmd = (SqlCommand)connection.CreateCommand();
            cmd.Connection = (SqlConnection)connection;
            if (trans != null)
            {
                cmd.Transaction = (SqlTransaction)trans;
            }
            cmd.CommandType = commandType;
            cmd.CommandText = commandText;
            return cmd;
        }

        /// <summary>
        /// 获取数据适配器对象
        /// </summary>
        /// <returns>数据适配器对象</returns>
        internal override IDbDataAdapter CreateDataAdapter()
        {
            return new SqlDataAdapter();
        }

        /// <summary>
        /// 获取数据库参数
        /// </summary>
        /// <param name="parameterName">参数名</param>
        /// <param name="parameterValue">参数值</param>
        /// <returns>数据库参数</returns>
        internal override IDataParameter CreateParameter(string parameterName, object parameterValue)
        {
            // For example, ("Name", "abc") gives @Name, which SqlClient types as NVarChar from the
            // string value; a null value for an input parameter is turned into DBNull by
            // AttachParameters when the command is built.
            return new SqlParameter(SqlServer.conParameterPrefix + parameterName, parameterValue);
        }

        /// <summary>
        /// 获取数据库连接对象
        /// </summary>
        /// <param name="connectionString">数据库连接字符串</param>
        /// <returns>数据库连接对象</returns>
        internal override IDbConnection GetConnection(string connectionString)
        {
            return new SqlConnection(connectionString);
        }

        /// <summary>
        /// 获取参数前缀
        /// </summary>
        /// <returns>参数前缀</returns>
        internal override string GetParameterPrefix()
        {
            return SqlServer.conParameterPrefix;
        }

        internal override string WrapKeyWord(string keyWord)
        {
            // For example, Order becomes [Order], so it can be used in SQL text as a table or
            // column name.
            return '[' + keyWord + ']';
        }
    }
}
