/*
 * Extension that falls back to DatabaseUtils.DefaultConnection when the given connection is null.
 */
namespace Market.Lib.Persistence.Database.SGDB
{
    public static class ConnectionHelper
    {
        public static IConnection GetConn(this IConnection connection)
        {
            return (connection != null ? connection : Engine.DatabaseUtils.DefaultConnection);
        }
    }
}
