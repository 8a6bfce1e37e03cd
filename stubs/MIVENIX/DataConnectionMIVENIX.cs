// Stand-in for the MIVENIX data connection library, which this project does not hold: it hands the
// SQL on to PostgreSQL through Npgsql, one connection per call. Only the members the DAL calls.
using Npgsql;
using System;
using System.Data;

namespace MIVENIX
{
    public class DataConnectionMIVENIX
    {
        /// <summary>
        /// The environment variable MIVENIX_CONNECTION, else the local database that db/setup.sh
        /// makes.
        /// </summary>
        public static readonly string ConnectionString = Environment.GetEnvironmentVariable("MIVENIX_CONNECTION")
            ?? "Host=localhost;Username=qrcode;Password=qrcode;Database=qrcode";

        public DataTable Select(string sql)
        {
            using (var con = new NpgsqlConnection(ConnectionString))
            using (var cmd = new NpgsqlCommand(sql, con))
            {
                con.Open();
                var dt = new DataTable();
                using (var reader = cmd.ExecuteReader())
                    dt.Load(reader);
                return dt;
            }
        }

        public void Exec(string sql)
        {
            using (var con = new NpgsqlConnection(ConnectionString))
            using (var cmd = new NpgsqlCommand(sql, con))
            {
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }
    }
}
