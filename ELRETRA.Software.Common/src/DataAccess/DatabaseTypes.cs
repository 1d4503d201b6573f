namespace ELRETRA.Software.Common.DataAccess
{
    /// <summary>
    /// 数据库类型, the app setting "DataBase" holds its number
    /// </summary>
    public enum DatabaseTypes
    {
        SqlServer = 0,
        Oracle = 1
    }
}
