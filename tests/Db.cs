using System;
using System.Linq;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace rPlanControl.dal.Tests
{
    /// <summary>
    /// The settings a calling program reads, and direct SQL for the rows a test needs that no DAO
    /// writes. Every test starts on empty tables.
    /// </summary>
    public abstract class DbTest
    {
        protected static readonly IConfiguration Config = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build();

        static readonly string[] Tables =
        {
            "actionslog", "authpaylog", "calendar", "calendarholiday", "category", "dayplan", "dayworkcontractor",
            "dayworkworker", "documenttype", "emailinfo", "emailtemplate", "machine", "note", "notifications",
            "permission", "plan", "rolepermision", "subcontractor", "subcontractordocument", "user", "useremail",
            "usergroup", "userrole", "work", "workcontractor", "workmachine", "workworker", "worker", "workerdocument"
        };

        protected DbTest()
        {
            Exec(string.Concat(Tables.Select(t => $"DELETE FROM `{t}`;")));
        }

        /// <summary>Runs SQL with the values as parameters @p0, @p1, ...; returns the last insert id.</summary>
        protected static int Exec(string sql, params object[] values)
        {
            using var connection = new MySqlConnection(Config.GetConnectionString("URLDbConnection"));
            connection.Open();
            using var command = new MySqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            command.ExecuteNonQuery();
            return (int)command.LastInsertedId;
        }

        protected static object Scalar(string sql, params object[] values)
        {
            using var connection = new MySqlConnection(Config.GetConnectionString("URLDbConnection"));
            connection.Open();
            using var command = new MySqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return command.ExecuteScalar();
        }
    }
}
