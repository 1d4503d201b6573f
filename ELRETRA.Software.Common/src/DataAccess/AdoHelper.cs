/*
 * Runs ADO.NET commands the same way for every provider. A subclass, chosen by CreateHelper,
 * supplies the provider objects: commands, adapters, parameters, connections, the parameter prefix
 * and identifier quoting. Each Execute* method comes in a connection form and a transaction form,
 * and both forward to a private worker that takes the connection plus an optional transaction.
 * Each worker opens the connection only if it is not already open, builds the command through
 * CreateCommand and attaches parameters through AttachParameters. It then runs the command,
 * disposes it, and closes the connection only if it opened it. A caller that passes an open
 * connection keeps ownership of it; ExecuteReader instead hands the closing to the returned
 * reader.
 */
namespace ELRETRA.Software.Common.DataAccess
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using global::MySql.Data.MySqlClient;
    using System.Data.OracleClient;

    /// <summary>
    /// ADO.NET帮助类
    /// </summary>
    internal abstract class AdoHelper
    {
        #region pubfunction

        /// <summary>
        /// 获取数据库命令
        /// </summary>
        /// <param name="connection">数据库连接对象</param>
        /// <param name="trans">事物</param>
        /// <param name="commandType">命令类型</param>
        /// <param name="commandText">命令内容</param>
        /// <returns>数据库命令</returns>
        internal abstract IDbCommand CreateCommand(IDbConnection connection, IDbTransaction trans, CommandType commandType, string commandText);

        /// <summary>
        /// 获取数据适配器对象
        /// </summary>
        /// <returns>数据适配器对象</returns>
        internal abstract IDbDataAdapter CreateDataAdapter();

        /// <summary>
        /// 获取数据库参数
        /// </summary>
        /// <param name="parameterName">参数名</param>
        /// <param name="parameterValue">参数值</param>
        /// <returns>数据库参数</returns>
        internal abstract IDataParameter CreateParameter(string parameterName, object parameterValue);

        /// <summary>
        /// 获取数据库连接对象
        /// </summary>
        /// <param name="connectionString">数据库连接字符串</param>
        /// <returns>数据库连接对象</returns>
        internal abstract IDbConnection GetConnection(string connectionString);

        /// <summary>
        /// 获取参数前缀
        /// </summary>
        /// <returns>参数前缀</returns>
        internal abstract string GetParameterPrefix();

        /// <summary>
        /// Wraps an identifier in the provider's quoting so reserved words can be used as table or
        /// column names: SqlServer turns Order into [Order] and OracleServer puts it in double
        /// quotes.
        /// </summary>
        internal abstract string WrapKeyWord(string keyWord);

        #endregion

        #region command相关

        /// <summary>
        /// 给command附加参数.
        /// </summary>
        /// <param name="command">command对象</param>
        /// <param name="commandParameters">参数数组</param>
        protected virtual void AttachParameters(IDbCommand command, params IDataParameter[] commandParameters)
        {
            // A null array attaches nothing and returns without looking at the command, so the
            // null-command check below applies only when parameters were passed.
            if (commandParameters != null)
            {
                if (command == null)
                {
                    throw new ArgumentNullException("command");
                }

                if (commandParameters != null)
                {
                    foreach (IDataParameter parameter in commandParameters)
                    {
                        // Null entries in the array are skipped rather than added.
                        if (parameter != null)
                        {
                            // An input value left as C# null becomes DBNull.Value, because
                            // providers treat a null Value as a missing argument rather than SQL
                            // NULL; Output and ReturnValue parameters keep their value since the
                            // database fills them.
                            if ((parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Input) && (parameter.Value == null))
                            {
                                parameter.Value = DBNull.Value;
                            }

                            // The caller's parameter object itself is added, so output values
                            // written by the database can be read back through the caller's own
                            // reference.
                            command.Parameters.Add(parameter);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 新建AdoHelper对象
        /// </summary>
        /// <param name="dataBaseType">数据库类型</param>
        /// <returns>AdoHelper对象</returns>
        internal static AdoHelper CreateHelper(DatabaseTypes dataBaseType)
        {
            // Only Oracle gets its own helper; every other DatabaseTypes value falls through to
            // the SqlServer helper.
            if (dataBaseType == DatabaseTypes.Oracle)
            {
                return new OracleServer();
            }
            else
            {
                return new SqlServer();
            }
        }

        /// <summary>
        /// 释放command对象
        /// </summary>
        /// <param name="command">command对象</param>
        private void DisposeCommand(IDbCommand command)
        {
            if (command != null)
            {
                // Clearing the collection detaches the caller's parameter objects from this
                // command, so the same objects can be passed to another command later; SqlClient
                // refuses to add a parameter that still belongs to another command's collection.
                command.Parameters.Clear();
                command.Dispose();
            }
        }
        #endregion

        #region ExecuteDataSet

        /// <summary>
        /// 给定连接的数据库用假设参数执行一个sql命令（返回数据集）
        /// </summary>
        /// <param name="connection">一个现有的数据库连接</param>
        /// <param name="commandType">命令类型(存储过程, 文本, 等等)</param>
        /// <param name="commandText">存储过程名称或者sql命令语句</param>
        /// <param name="commandParameters">执行命令所用参数的集合</param>
        /// <returns>结果数据集</returns>
        internal virtual DataSet ExecuteDataset(IDbConnection connection, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            // A null transaction means the command runs on the connection outside any transaction.
            return ExecuteDataset(connection, null, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// 在指定数据库上下文的一个有效的事务中执行一个sql命令（返回数据集）
        /// </summary>
        /// <param name="trans">一个有效的事务</param>
        /// <param name="commandType">命令类型(存储过程, 文本, 等等)</param>
        /// <param name="commandText">存储过程名称或者sql命令语句</param>
        /// <param name="commandParameters">执行命令所用参数的集合</param>
        /// <returns>结果数据集</returns>
        internal virtual DataSet ExecuteDataset(IDbTransaction trans, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            // The transaction must not be null, because its Connection supplies the connection the
            // command runs on.
            return ExecuteDataset(trans.Connection, trans, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// 根据数据库连接或者数据库连接和事务用特定的参数执行命令并返回结果集
        /// </summary>
        /// <param name="connection">数据库连接</param>
        /// <param name="trans">数据事务(可以为空)</param>
        /// <param name="commandType">命令类型(存储过程, 文本, 等等)</param>
        /// <param name="commandText">存储过程名称或者sql命令语句</param>
        /// <param name="commandParameters">执行命令所用参数的集合</param>
        /// <returns>结果数据集</returns>
        private DataSet ExecuteDataset(IDbConnection connection, IDbTransaction trans, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            // Records whether this call opened the connection, so finally closes only what it
            // opened; a connection passed in already open is left open for the caller.
            bool mustCloseConnection = false;

            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
                mustCloseConnection = true;
            }

            // The adapter is created before the try block, so finally disposes it even when
            // building the command or filling fails.
            IDbDataAdapter dataAdapter = this.CreateDataAdapter();
            IDbCommand cmd = null;
            DataSet dataSet = new DataSet();

            try
            {
                // CreateCommand casts the connection and transaction to the provider's concrete
                // types, so both must come from the same provider as this helper (for example from
                // GetConnection), or the cast throws.
                cmd = this.CreateCommand(connection, trans, commandType, commandText);
                AttachParameters(cmd, commandParameters);

                dataAdapter.SelectCommand = cmd;
                // Fill loads every result set the command returns, one DataTable per result set,
                // named Table, Table1 and so on.
                dataAdapter.Fill(dataSet);
            }
            finally
            {
                // The command is disposed before the connection is closed, and both happen even
                // when Fill throws.
                this.DisposeCommand(cmd);

                if (mustCloseConnection)
                {
                    connection.Close();
                }

                // IDbDataAdapter does not extend IDisposable, so the cast checks at run time
                // whether the concrete adapter can be disposed; SqlDataAdapter and
                // OracleDataAdapter both derive from DbDataAdapter and can.
                IDisposable disposableObject = dataAdapter as IDisposable;

                if (disposableObject != null)
                {
                    disposableObject.Dispose();
                }
            }

            // The DataSet holds its own rows, so it stays usable after the connection has been
            // closed.
            return dataSet;
        }
        #endregion

        #region ExecuteNonQuery

        /// <summary>
        /// 在给定的数据库上下文中执行一个sql命令(不返回数据集)
        /// </summary>
        /// <param name="connection">一个有效的连接</param>
        /// <param name="commandType">命令类型(存储过程, 文本, 等等)</param>
        /// <param name="commandText">存储过程名称或者sql命令语句</param>
        /// <param name="commandParameters">执行命令所用参数的集合</param>
        /// <returns>执行命令所影响的行数</returns>
        internal virtual int ExecuteNonQuery(IDbConnection connection, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            return this.ExecuteNonQuery(connection, null, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// 在一个有效的数据库连接上下文中用已提供的参数执行一个sql命令(不返回数据集)
        /// </summary>
        /// <param name="trans">一个有效的事务</param>
        /// <param name="commandType">命令类型(存储过程, 文本, 等等)</param>
        /// <param name="commandText">存储过程名称或者sql命令语句</param>
        /// <param name="commandParameters">执行命令所用参数的集合</param>
        /// <returns>执行命令所影响的行数</returns>
        internal virtual int ExecuteNonQuery(IDbTransaction trans, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            return ExecuteNonQuery(trans.Connection, trans, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// 根据数据库连接和事务用特定的参数执行命令
        /// </summary>
        /// <param name="connection">数据库连接</param>
        /// <param name="trans">执行事务</param>
        /// <param name="commandType">命令类型(存储过程, 文本, 等等)</param>
        /// <param name="commandText">存储过程名称或者sql命令语句</param>
        /// <param name="commandParameters">执行命令所用参数的集合</param>
        /// <returns>执行命令所影响的行数</returns>
        private int ExecuteNonQuery(IDbConnection connection, IDbTransaction trans, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            // Uses the same open-only-if-closed rule as ExecuteDataset: finally closes the
            // connection only when this call opened it.
            bool mustCloseConnection = false;
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
                mustCloseConnection = true;
            }

            IDbCommand cmd = null;
            // Holds the provider's affected-row count; if ExecuteNonQuery throws, the exception
            // propagates after cleanup, so the initial 0 is never returned for a failed call.
            int retval = 0;
            try
            {
                // Create a command and prepare it for execution
                cmd = CreateCommand(connection, trans, commandType, commandText);

                AttachParameters(cmd, commandParameters);

                // Finally, execute the command.
                retval = cmd.ExecuteNonQuery();
            }
            finally
            {
                DisposeCommand(cmd);
                if (mustCloseConnection)
                {
                    connection.Close();
                }
            }

            return retval;
        }
        #endregion

        #region ExecuteReader

        /// <summary>
        /// 执行指定数据库连接对象的数据阅读器.
        /// </summary>
        /// <remarks>
        /// 如果连接由本方法打开，数据阅读器关闭时将关闭连接。
        /// </remarks>
        /// <param name="connection">数据库连接</param>
        /// <param name="commandType">命令类型(存储过程, 文本, 等等)</param>
        /// <param name="commandText">ado.net语句或者存储过程</param>
        /// <param name="commandParameters">sql语句中参数的参数数组</param>
        /// <returns>包含结果的数据阅读器</returns>
        internal virtual IDataReader ExecuteReader(IDbConnection connection, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            return ExecuteReader(connection, null, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// 执行指定数据库连接对象的数据阅读器.
        /// </summary>
        /// <remarks>
        /// 如果连接由本方法打开，数据阅读器关闭时将关闭连接。
        /// </remarks>
        /// <param name="trans">一个有效的数据事物</param>
        /// <param name="commandType">命令类型(存储过程, 文本, 等等)</param>
        /// <param name="commandText">ado.net语句或者存储过程</param>
        /// <param name="commandParameters">sql语句中参数的参数数组</param>
        /// <returns>包含结果的数据阅读器</returns>
        internal virtual IDataReader ExecuteReader(IDbTransaction trans, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            return this.ExecuteReader(trans.Connection, trans, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// 在一个有效的数据库连接对象上用特定的参数执行命令
        /// </summary>
        /// <param name="connection">数据库连接</param> 
        /// <param name="trans">执行命令的事务。</param>
        /// <param name="commandType">命令类型(存储过程, 文本, 等等)</param>
        /// <param name="commandText">存储过程名称或者sql命令语句</param>
        /// <param name="commandParameters">执行命令所用参数的集合</param>
        /// <returns>包含结果的数据阅读器</returns>
        private IDataReader ExecuteReader(IDbConnection connection, IDbTransaction trans, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            // 如果需要关闭当前连接
            bool mustCloseConnection = false;
            // Unlike the other workers, this one cannot close the connection in finally, because
            // the returned reader still needs it after this method returns.
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
                mustCloseConnection = true;
            }

            IDbCommand cmd = null;
            try
            {
                cmd = this.CreateCommand(connection, trans, commandType, commandText);
                AttachParameters(cmd, commandParameters);
                // When this call opened the connection, CloseConnection makes closing or disposing
                // the reader close the connection too, so the caller must close the reader; a
                // connection the caller passed in already open stays open after the reader closes.
                if (mustCloseConnection)
                {
                    // 当连接关闭时通知数据阅读器释放连接和命令
                    return cmd.ExecuteReader(CommandBehavior.CloseConnection);
                }
                else
                {
                    return cmd.ExecuteReader();
                }
            }
            catch
            {
                // On failure no reader exists to take over the connection, so it is closed here if
                // this call opened it, and the original exception is rethrown.
                if (mustCloseConnection)
                {
                    connection.Close();
                }
                throw;
            }
            finally
            {
                // Output and return values are filled in when the reader closes, so a command that
                // has such parameters keeps them
                if (commandParameters == null || Array.TrueForAll(commandParameters, p => p == null || p.Direction == ParameterDirection.Input))
                {
                    // For example, parameters [Input, Output] fail the test, so the command is not
                    // disposed and its parameters stay attached; [Input, Input], arrays with only
                    // null entries, or a null array pass, and the command is cleared and disposed
                    // before the caller receives the reader.
                    DisposeCommand(cmd);
                }
            }
        }

        #endregion

        #region ExecuteScalar

        /// <summary>
        /// 返回第一行中第一个单元作为结果。忽略其他行或者列.
        /// </summary>
        /// <param name="connection">一个存在的数据库连接</param>
        /// <param name="commandType">命令类型(存储过程, 文本, 等等)</param>
        /// <param name="commandText">存储过程名称或者sql命令语句</param>
        /// <param name="commandParameters">执行命令所用参数的集合</param>
        /// <returns>结果集的第一行第一单元 </returns>
        internal virtual object ExecuteScalar(IDbConnection connection, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            return this.ExecuteScalar(connection, null, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// 返回第一行中第一个单元作为结果。忽略其他行或者列.
        /// </summary>
        /// <param name="trans">一个有效的数据事务</param>
        /// <param name="commandType">命令类型(存储过程, 文本, 等等)</param>
        /// <param name="commandText">存储过程名称或者sql命令语句</param>
        /// <param name="commandParameters">执行命令所用参数的集合</param>
        /// <returns>结果集首行首列的值</returns>
        internal virtual object ExecuteScalar(IDbTransaction trans, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            return this.ExecuteScalar(trans.Connection, trans, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// 执行一个数据库查询, 返回第一行第一列。
        /// </summary>
        /// <param name="connection">连接对象 </param>
        /// <param name="trans">事务对象</param>
        /// <param name="commandType">命令类型 </param>
        /// <param name="commandText">sql语句</param>
        /// <param name="commandParameters">参数列表</param>
        /// <returns>第一行第一列</returns>
        private object ExecuteScalar(IDbConnection connection, IDbTransaction trans, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            bool mustCloseConnection = false;
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
                mustCloseConnection = true;
            }

            IDbCommand cmd = null;
            object retval = null;
            try
            {
                cmd = this.CreateCommand(connection, trans, commandType, commandText);
                AttachParameters(cmd, commandParameters);

                // The result is the first column of the first row: an empty result gives null,
                // while a database NULL in that cell gives DBNull.Value, and DBHelper.ConvertToInt
                // maps both to 0.
                retval = cmd.ExecuteScalar();
            }
            finally
            {
                DisposeCommand(cmd);
                if (mustCloseConnection)
                {
                    connection.Close();
                }
            }

            return retval;
        }
        #endregion
    }
}
