/*
 * Maps the entity classes to database tables for EF Core. It holds one DbSet per table and sets
 * explicit keys for the four entities whose key property does not follow the Id or <Type>Id naming
 * convention. It also sets a text-keyed link from permissions to user groups, two composite
 * relationships tying each document to the work link it belongs to, a column default and date-only
 * column types. The provider and the connection come from the options handed to the constructor.
 */
using Microsoft.EntityFrameworkCore;

namespace rPlanControl.dal.Entities
{
    /// <summary>
    /// The EF Core context every DAO works through. Tables are named as the entities and columns
    /// as their properties, as the raw SQL of the DAOs writes them.
    /// </summary>
    public class RpcDbContext : DbContext
    {
        /// <summary>
        /// Nothing is configured here: the provider and connection string arrive in the options, so
        /// a caller has to build them before the context can be used.
        /// </summary>
        public RpcDbContext(DbContextOptions<RpcDbContext> options) : base(options)
        {
        }

        public DbSet<ActionsLog> ActionsLog { get; set; }
        public DbSet<AuthPayLog> AuthPayLog { get; set; }
        public DbSet<Calendar> Calendar { get; set; }
        public DbSet<CalendarHoliday> CalendarHoliday { get; set; }
        public DbSet<Category> Category { get; set; }
        public DbSet<DayPlan> DayPlan { get; set; }
        public DbSet<DayWorkContractor> DayWorkContractor { get; set; }
        public DbSet<DayWorkWorker> DayWorkWorker { get; set; }
        public DbSet<DocumentType> DocumentType { get; set; }
        public DbSet<EmailInfo> EmailInfo { get; set; }
        public DbSet<EmailTemplate> EmailTemplate { get; set; }
        public DbSet<Machine> Machine { get; set; }
        public DbSet<Note> Note { get; set; }
        public DbSet<Notifications> Notifications { get; set; }
        public DbSet<Permission> Permission { get; set; }
        public DbSet<Plan> Plan { get; set; }
        public DbSet<RolePermision> RolePermision { get; set; }
        public DbSet<SubContractor> SubContractor { get; set; }
        public DbSet<SubContractorDocument> SubContractorDocument { get; set; }
        public DbSet<User> User { get; set; }
        public DbSet<UserEmail> UserEmail { get; set; }
        public DbSet<UserGroup> UserGroup { get; set; }
        public DbSet<UserRole> UserRole { get; set; }
        public DbSet<Work> Work { get; set; }
        public DbSet<WorkContractor> WorkContractor { get; set; }
        public DbSet<WorkMachine> WorkMachine { get; set; }
        public DbSet<WorkWorker> WorkWorker { get; set; }
        public DbSet<Worker> Worker { get; set; }
        public DbSet<WorkerDocument> WorkerDocument { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Without these calls EF finds no key for the four entities and model building throws,
            // because HolidayId, TemplateId, RoleId and GroupName do not match the Id naming
            // convention.
            modelBuilder.Entity<CalendarHoliday>().HasKey(m => m.HolidayId);
            modelBuilder.Entity<EmailTemplate>().HasKey(m => m.TemplateId);
            modelBuilder.Entity<UserRole>().HasKey(m => m.RoleId);
            modelBuilder.Entity<UserGroup>().HasKey(m => m.GroupName);

            // A permission names its group by the GroupName text, which is the key given to
            // UserGroup above.
            modelBuilder.Entity<Permission>()
                .HasOne(m => m.GroupNameNavigation)
                .WithMany(m => m.Permission)
                .HasForeignKey(m => m.GroupName);

            // Documents hang off the link of their work and contractor (or worker); no link id is
            // stored in a document, and the links are deleted and re-inserted without touching
            // the documents.
            modelBuilder.Entity<SubContractorDocument>()
                .HasOne(m => m.WorkContractor)
                .WithMany(m => m.SubContractorDocument)
                .HasForeignKey(m => new { m.WorkId, m.SubContractorId })
                .HasPrincipalKey(m => new { m.WorkId, m.ContractorId })
                .OnDelete(DeleteBehavior.NoAction);
            // As with contractor documents, the principal side is a pair that is not WorkWorker's
            // primary key, so EF treats (WorkId, WorkerId) as an alternate key, which must be
            // unique per link. A document whose WorkId is null belongs to no link.
            modelBuilder.Entity<WorkerDocument>()
                .HasOne(m => m.WorkWorker)
                .WithMany(m => m.WorkerDocument)
                .HasForeignKey(m => new { m.WorkId, m.WorkerId })
                .HasPrincipalKey(m => new { m.WorkId, m.WorkerId })
                .OnDelete(DeleteBehavior.NoAction);

            // The database fills active with 1 when an insert leaves it out. EF omits a bool that
            // still holds its CLR default of false, so a document added through the context with
            // active = false is stored as 1.
            modelBuilder.Entity<SubContractorDocument>().Property(m => m.active).HasDefaultValueSql("1");
            modelBuilder.Entity<WorkerDocument>().Property(m => m.active).HasDefaultValueSql("1");

            // Date-only columns drop the time of day, so a PlanDate of 4 Jan 2027 14:30 is stored
            // and compared as 2027-01-04.
            modelBuilder.Entity<DayWorkWorker>().Property(m => m.PlanDate).HasColumnType("date");
            modelBuilder.Entity<DayWorkContractor>().Property(m => m.PlanDate).HasColumnType("date");
            modelBuilder.Entity<DayPlan>().Property(m => m.PlanDate).HasColumnType("date");
        }
    }
}
