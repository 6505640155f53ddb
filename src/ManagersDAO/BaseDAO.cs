/*
 * Gives each data-access class a MySQL-backed RpcDbContext built from the configured connection
 * string. The protected db property hands out that context, and rebuilds it through Init once its
 * connection has been disposed.
 */
using rPlanControl.dal.Entities;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;
using MySql.Data.MySqlClient;

namespace rPlanControl.dal.ManagersDAO;

public class BaseDAO
{
    protected RpcDbContext _db;
    protected RpcDbContext db
    {
        get
        {
            // Casting to MySqlConnection exposes IsDisposed. A disposed connection makes the
            // getter build and store a fresh context instead of handing back the old one.
            if (!((MySqlConnection)_db?.Database?.GetDbConnection()).IsDisposed)
                return _db;
            else
                return Init();
        }
        set { _db = value; }
    }

    public IConfiguration Configuration { get; set; }

    public BaseDAO(IConfiguration configuration)
    {
        Configuration = configuration;
        _db = Init();
    }

    public RpcDbContext Init()
    {
        string urldbConfig = Configuration.GetConnectionString("URLDbConnection");
        var optionsBuilder = new DbContextOptionsBuilder<RpcDbContext>();
        optionsBuilder.UseMySQL(urldbConfig);
        // Init stores the new context in _db itself as well as returning it, so the getter's
        // fallback also replaces the field.
        _db = new RpcDbContext(optionsBuilder.Options);
        // EnsureCreated builds the database and its tables from the model only when the database
        // does not exist yet. It leaves an existing one unchanged.
        _db.Database.EnsureCreated();
        return _db;
    }

    ~BaseDAO()
    {
        if (_db != null)
            _db.Dispose();
    }
}
