/*
 * Shared base for the database tests. It loads appsettings.json once and empties every table in
 * its constructor, which xUnit runs for each fact because it makes a new test class instance each
 * time. It also offers raw-SQL helpers, plus factories that save contractors, workers, works,
 * links and document types through the DAOs, so the returned objects carry their generated ids.
 * Parallel runs are turned off for the assembly, since every test uses the same database and each
 * constructor deletes everything in it.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using rPlanControl.dal.Entities;
using rPlanControl.dal.ManagersDAO;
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
        /// <summary>
        /// Read once for the whole test assembly. Run takes the URLDbConnection connection string
        /// from it, and the DAOs get the same object.
        /// </summary>
        protected static readonly IConfiguration Config = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build();

        /// <summary>
        /// Every table the context maps, 29 names in lower case. A table left off this list would
        /// keep rows from earlier facts.
        /// </summary>
        static readonly string[] Tables =
        {
            "actionslog", "authpaylog", "calendar", "calendarholiday", "category", "dayplan", "dayworkcontractor",
            "dayworkworker", "documenttype", "emailinfo", "emailtemplate", "machine", "note", "notifications",
            "permission", "plan", "rolepermision", "subcontractor", "subcontractordocument", "user", "useremail",
            "usergroup", "userrole", "work", "workcontractor", "workmachine", "workworker", "worker", "workerdocument"
        };

        protected DbTest()
        {
            // One command of 29 statements, such as DELETE FROM `actionslog`;DELETE FROM
            // `authpaylog`;… with each table name quoted in backticks.
            Exec(string.Concat(Tables.Select(t => $"DELETE FROM `{t}`;")));
        }

        /// <summary>Runs SQL with the values as parameters @p0, @p1, ...; returns the last insert id.</summary>
        protected static int Exec(string sql, params object[] values) =>
            Run(sql, values, command => { command.ExecuteNonQuery(); return (int)command.LastInsertedId; });

        /// <summary>
        /// Returns the first column of the first row as the provider types it. A MySQL COUNT(*)
        /// comes back as a long, hence 1L in the asserts.
        /// </summary>
        protected static object Scalar(string sql, params object[] values) => Run(sql, values, command => command.ExecuteScalar());

        static T Run<T>(string sql, object[] values, Func<MySqlCommand, T> run)
        {
            using var connection = new MySqlConnection(Config.GetConnectionString("URLDbConnection"));
            connection.Open();
            using var command = new MySqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return run(command);
        }

        protected static SubContractor NewContractor(string name, ContractorType type = ContractorType.Company, string email = null)
        {
            // The abbreviation is the first three letters in capitals, so "Instalaciones Tey"
            // gives INS. A name shorter than three characters makes Substring throw.
            var contractor = new SubContractor { Name = name, Abbreviation = name.Substring(0, 3).ToUpper(), SubContractorType = (int)type, Email = email };
            new ContractistesDAO(Config).SubContractorEdit(contractor);
            return contractor;
        }

        protected static Worker NewWorker(int contractorId, string names, string dni = null, WorkerType type = WorkerType.Salaried)
        {
            var worker = new Worker { Names = names, Surnames = "Soler", Dninumber = dni, SubContractorId = contractorId, WorkerType = (int)type };
            // Saves the worker with no work link, so a worker made after Link is not on that work.
            new WorkerDAO(Config).SaveWorker(worker);
            return worker;
        }

        protected static Work NewWork(string code, DateTime? start = null, DateTime? end = null)
        {
            // Alias is "Obra " plus the code, and the alert lists show it as the work name.
            var work = new Work { Code = code, Alias = "Obra " + code, Abbreviation = code, DisplayName = code, StartDate = start, EndDate = end };
            new WorkDAO(Config).SaveWork(work);
            return work;
        }

        /// <summary>Links the contractor, and with it its workers, to the work.</summary>
        protected static void Link(int workId, int contractorId, int? parentId = null)
        {
            // Each link made here has isactive true; parentId, when given, names the parent
            // contractor within the work.
            new WorkDAO(Config).SaveWorkContractor(new WorkContractor { WorkId = workId, ContractorId = contractorId, ParentId = parentId, isactive = true });
        }

        protected static DocumentType SaveType(DocumentType type)
        {
            // The save writes the new DocumentTypeId into the object, which is then returned as
            // is.
            new DocumentDAO(Config).DocumentTypeSave(type);
            return type;
        }
    }
}
