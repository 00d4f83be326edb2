/*
 * Reads the "KCOM" entry from the application configuration and wraps it as an Npgsql
 * connection-string builder.
 */
using Npgsql;
using System.Configuration;

namespace KCOMDataModel.Common
{
    public static class ConnectStringBuilder
    {
        public static NpgsqlConnectionStringBuilder KCOMConnectionString()
        {
            return new NpgsqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["KCOM"].ConnectionString);
        }
    }
}
