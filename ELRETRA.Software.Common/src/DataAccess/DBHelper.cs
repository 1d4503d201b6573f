/*
 * Exposes the data-access helpers to the rest of the program as static methods. Every member that
 * needs a provider first calls InitHelper. On first use, InitHelper reads the DataBase app
 * setting, converts it to DatabaseTypes and caches the matching AdoHelper; all later calls reuse
 * that cached helper and type. The Execute* methods only forward to the helper, so the rules for
 * opening and closing connections are AdoHelper's. CheckDBNull, ConvertToInt and
 * ReadConnectionString work without the helper and only turn database or configuration values into
 * plain ones.
 */
namespace ELRETRA.Software.Common.DataAccess
{
    using System;
    using System.Configuration;
    using System.Data;
    using ELRETRA.Software.Common.Tool;

    public sealed class DBHelper
    {
        /// <summary>
        /// Provider helper built once by InitHelper and shared by every later static call; a change
        /// to the DataBase setting after the first call is not picked up.
        /// </summary>
        private static AdoHelper m_AdoHelper;
        /// <summary>
        /// Stays at the enum's default value when the DataBase setting is missing.
        /// </summary>
        private static DatabaseTypes m_DatabaseType;

        #region 公共方法

        /// <summary>
        ///判断给的的值是否等于DBNull，如果为DBNull返回相应的类型的初始值
        /// </summary>
        /// <param name="fieldValue"> 要判断的值</param>
        /// <param name="dbType"> 字段类型</param>
        /// <returns> object值</returns>
        public static object CheckDBNull(object fieldValue, DbType dbType)
        {
            // Only DBNull.Value is replaced; a C# null or any real value comes back unchanged.
            if (fieldValue == DBNull.Value)
            {
                //根据字段类型返回相应的类型的初始值
                switch (dbType)
                {
                    case DbType.String:
                    case DbType.StringFixedLength:
                    case DbType.AnsiString:
                    case DbType.AnsiStringFixedLength:
                        {
                            fieldValue = string.Empty;
                            return fieldValue;
                        }
                    case DbType.Binary:
                        {
                            // A DBNull binary value becomes a new one-byte array holding a single
                            // zero byte, not an empty array.
                            byte[] b = new byte[1];
                            fieldValue = b;
                            return fieldValue;
                        }
                    case DbType.Date:
                    case DbType.DateTime:
                    case DbType.Time:
                        {
                            // A DBNull date or time becomes the local time at the moment of the
                            // call, so two calls return different values.
                            fieldValue = DateTime.Now;
                            return fieldValue;
                        }
                    default:
                        {
                            // Every other DbType, including Boolean, Decimal, Int64 and Guid, gets
                            // a boxed int 0; for example DBNull with DbType.Int64 returns an
                            // Int32, so the caller must unbox it as int.
                            fieldValue = 0;
                            break;
                        }
                }
            }

            return fieldValue;
        }

        /// <summary>
        /// 将object转化为整形
        /// </summary>
        /// <param name="fieldValue">object</param>
        /// <returns>整形值</returns>
        public static int ConvertToInt(object fieldValue)
        {
            int returnValue = 0;

            // Null and DBNull both give 0. Anything else goes through Convert.ToInt32, which
            // parses numeric strings and rounds doubles to the nearest even on a tie (2.5 gives 2,
            // 3.5 gives 4). It throws on non-numeric text or a value outside the Int32 range.
            if (fieldValue != null && fieldValue != DBNull.Value)
            {
                returnValue = Convert.ToInt32(fieldValue);
            }

            return returnValue;
        }

        /// <summary>
        /// 创建参数
        /// </summary>
        /// <param name="parameterName">参数名</param>
        /// <param name="parameterValue">参数值</param>
        /// <returns>参数</returns>
        public static IDataParameter CreateParameter(string parameterName, object parameterValue)
        {
            // The provider adds its prefix, so pass the bare name: CreateParameter("Id", 5) gives
            // @Id under SqlServer and :Id under OracleServer.
            InitHelper();
            return m_AdoHelper.CreateParameter(parameterName, parameterValue);
        }

        /// <summary>
        /// 在给定的数据库上下文中执行一个IDbCommand然后返回DataSet
        /// </summary>
        /// <param name="connection">一个有效的(Connection)连接</param>
        /// <param name="commandType">命令类型(存储过程, 文本, 等等)</param>
        /// <param name="commandText">存储过程名称或者sql命令语句</param>
        /// <param name="commandParameters">执行命令所用参数的集合</param>
        /// <returns>结果数据集</returns>
        public static DataSet ExecuteDataset(IDbConnection connection, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            InitHelper();
            return m_AdoHelper.ExecuteDataset(connection, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// 在一个有效的数据库连接上下文中用已提供的参数执行一个SQL命令
        /// </summary>
        /// <param name="trans">一个有效的事务</param>
        /// <param name="commandType">命令类型(存储过程, 文本, 等等)</param>
        /// <param name="commandText">存储过程名称或者sql命令语句</param>
        /// <param name="commandParameters">执行命令所用参数的集合</param>
        /// <returns>结果数据集</returns>
        public static DataSet ExecuteDataset(IDbTransaction trans, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            InitHelper();
            return m_AdoHelper.ExecuteDataset(trans, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// 在给定的数据库上下文中执行一个IDbCommand(不返回数据集)
        /// </summary>
        /// <param name="connection">一个有效的(Connection)连接</param>
        /// <param name="commandType">命令类型(存储过程, 文本, 等等)</param>
        /// <param name="commandText">存储过程名称或者sql命令语句</param>
        /// <param name="commandParameters">执行命令所用参数的集合</param>
        /// <returns>执行命令所影响的行数</returns>
        public static int ExecuteNonQuery(IDbConnection connection, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            InitHelper();
            return m_AdoHelper.ExecuteNonQuery(connection, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// 在一个有效的数据库连接上下文中用已提供的参数执行一个SQL命令
        /// </summary>
        /// <param name="trans">一个有效的事务</param>
        /// <param name="commandType">命令类型(存储过程, 文本, 等等)</param>
        /// <param name="commandText">存储过程名称或者sql命令语句</param>
        /// <param name="commandParameters">执行命令所用参数的集合</param>
        /// <returns>执行命令所影响的行数</returns>
        public static int ExecuteNonQuery(IDbTransaction trans, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            InitHelper();
            return m_AdoHelper.ExecuteNonQuery(trans, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// 执行指定数据库连接对象的数据阅读器
        /// </summary>
        /// <param name="connection">一个有效的数据库连接</param>
        /// <param name="commandType">命令类型(存储过程, 文本, 等等)</param>
        /// <param name="commandText">存储过程名称或者sql命令语句</param>
        /// <param name="commandParameters">执行命令所用参数的集合</param>
        /// <returns>包含结果的数据阅读器</returns>
        public static IDataReader ExecuteReader(IDbConnection connection, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            InitHelper();
            // The caller must close the returned reader; the connection closes with it only when
            // it was not already open before this call.
            return m_AdoHelper.ExecuteReader(connection, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// 执行指定数据库连接对象的数据阅读器
        /// </summary>
        /// <param name="trans">一个有效的事务</param>
        /// <param name="commandType">命令类型(存储过程, 文本, 等等)</param>
        /// <param name="commandText">存储过程名称或者sql命令语句</param>
        /// <param name="commandParameters">执行命令所用参数的集合</param>
        /// <returns>包含结果的数据阅读器</returns>
        public static IDataReader ExecuteReader(IDbTransaction trans, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            InitHelper();
            return m_AdoHelper.ExecuteReader(trans, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// 返回第一行中第一个单元作为结果。忽略其他行或者列
        /// </summary>
        /// <param name="connection">一个有效的数据库连接</param>
        /// <param name="commandType">命令类型(存储过程, 文本, 等等)</param>
        /// <param name="commandText">存储过程名称或者sql命令语句</param>
        /// <param name="commandParameters">执行命令所用参数的集合</param>
        /// <returns>结果集的第一行第一单元</returns>
        public static object ExecuteScalar(IDbConnection connection, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            InitHelper();
            return m_AdoHelper.ExecuteScalar(connection, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// 返回第一行中第一个单元作为结果。忽略其他行或者列
        /// </summary>
        /// <param name="trans">一个有效的事务</param>
        /// <param name="commandType">命令类型(存储过程, 文本, 等等)</param>
        /// <param name="commandText">存储过程名称或者sql命令语句</param>
        /// <param name="commandParameters">执行命令所用参数的集合</param>
        /// <returns>结果集的第一行第一单元</returns>
        public static object ExecuteScalar(IDbTransaction trans, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            InitHelper();
            return m_AdoHelper.ExecuteScalar(trans, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// 获取IDbConnection数据库连接对象
        /// </summary>
        /// <param name="connectionString">连接字符串</param>
        /// <returns>IDbConnection数据库连接对象</returns>
        public static IDbConnection GetConnection(string connectionString)
        {
            InitHelper();
            // The connection comes back unopened. Execute* calls open it on demand and close it
            // after each call, or a caller can open it first to keep it across several calls or to
            // begin a transaction.
            return m_AdoHelper.GetConnection(connectionString);
        }
        #endregion

        #region 私有方法

        /// <summary>
        /// 初始化Helper类
        /// </summary>
        private static void InitHelper()
        {
            if (m_AdoHelper == null)
            {
                object dataBaseType = ConfigurationManager.AppSettings["DataBase"];
                if (dataBaseType != null)
                {
                    // The setting must be an integer string, and Convert.ToInt32 throws
                    // FormatException on other text. The number is cast without a range check, so
                    // a value outside the enum still becomes a DatabaseTypes and, not being
                    // Oracle, selects the SqlServer helper.
                    m_DatabaseType = (DatabaseTypes)Convert.ToInt32(dataBaseType);
                }

                m_AdoHelper = AdoHelper.CreateHelper(m_DatabaseType);
            }
        }
        #endregion

        /// <summary>
        /// Reads an app setting and passes it through EncryptHelper.DecodeBase64; a missing key
        /// gives an empty string rather than null, and the helper is not initialised here.
        /// </summary>
        public static string ReadConnectionString(string configKeyName)
        {
            object objConn = ConfigurationManager.AppSettings[configKeyName];
            string connectionString = "";
            if (objConn != null)
            {
                connectionString = EncryptHelper.DecodeBase64(objConn.ToString());
            }
            return connectionString;
        }

        #region 属性

        /// <summary>
        /// Calls InitHelper first, so it reports the type the cached helper was built from even if
        /// nothing else has run yet.
        /// </summary>
        public static DatabaseTypes DatabaseType
        {
            get
            {
                InitHelper();
                return m_DatabaseType;
            }
        }

        /// <summary>
        /// Gives : under OracleServer and @ otherwise, so SQL text written as ParameterPrefix +
        /// "Id" matches the names CreateParameter produces.
        /// </summary>
        public static string ParameterPrefix
        {
            get
            {
                InitHelper();
                return m_AdoHelper.GetParameterPrefix();
            }
        }

        /// <summary>
        /// Quotes the identifier with square brackets under SqlServer and double quotes under
        /// OracleServer.
        /// </summary>
        public static string WrapKeyWord(string keyWord)
        {
            InitHelper();
            return m_AdoHelper.WrapKeyWord(keyWord);
        }
        #endregion
    }
}
