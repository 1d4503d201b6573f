/*
 * Supplies the System.Data.OracleClient objects that AdoHelper's shared methods run on, using : as
 * the parameter prefix and double quotes around identifiers. CreateParameter gives string values
 * an explicit NVarChar type and size, while other values are typed by the provider.
 */
using System.Data;
using System.Data.OracleClient;

namespace ELRETRA.Software.Common.DataAccess
{
    internal class OracleServer : AdoHelper
    {
        private const string conParameterPrefix = ":";

        internal override IDbCommand CreateCommand(IDbConnection connection, IDbTransaction trans, CommandType commandType, string commandText)
        {
            OracleCommand cmd = null;
            // The connection must be an OracleConnection and any transaction an OracleTransaction;
            // otherwise these casts throw InvalidCastException.
            cmd = (OracleCommand)connection.CreateCommand();
            cmd.Connection = (OracleConnection)connection;
            if (trans != null)
            {
                cmd.Transaction = (OracleTransaction)trans;
            }

            cmd.CommandType = commandType;
            cmd.CommandText = commandText;

            return cmd;
        }

        internal override IDbDataAdapter CreateDataAdapter()
        {
            return new OracleDataAdapter();
        }

        internal override IDataParameter CreateParameter(string parameterName, object parameterValue)
        {
            if (parameterValue is string)
            {
                string strValue = (string)parameterValue;
                // Size is measured on a copy that turns an empty string into a single space, while
                // Value keeps the original. For example, "" gets Size 1 with Value "", and "abc"
                // gets Size 3.
                if (strValue.Length == 0)
                {
                    strValue = " ";
                }

                return new OracleParameter(OracleServer.conParameterPrefix + parameterName, OracleType.NVarChar, strValue.Length) { Value = parameterValue, Size = strValue.Length };
            }
            else
            {
                return new OracleParameter(OracleServer.conParameterPrefix + parameterName, parameterValue);
            }
        }

        internal override IDbConnection GetConnection(string connectionString)
        {
            return new OracleConnection(connectionString);
        }

        internal override string GetParameterPrefix()
        {
            return OracleServer.conParameterPrefix;
        }

        internal override string WrapKeyWord(string keyWord)
        {
            return '"' + keyWord + '"';
        }
    }
}
