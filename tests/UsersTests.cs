/*
 * Exercises the data access classes for users, roles, permissions, the action log, calendars and
 * holidays, categories, machines, notes and search against the database that DbTest provides,
 * together with its Config, Exec, Scalar and NewWork/NewWorker/NewContractor helpers. Each test
 * seeds rows, either with raw SQL through Exec or with the DAO under test, and then reads them
 * back, often through a new DAO instance. NewRole and NewUser create the role and user rows most
 * user tests need. UseOnADay builds a work, a worker and a planned day row so that category and
 * machine ids can be recorded as in use. The last test works on temporary folders and the static
 * GlobalAccess image names rather than on the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using rPlanControl.dal.Entities;
using rPlanControl.dal.ManagersDAO;
using rPlanControl.dal.Models;
using Xunit;

namespace rPlanControl.dal.Tests
{
    /// <summary>Users, security and reference data.</summary>
    public class UsersTests : DbTest
    {
        /// <summary>
        /// The int that Exec returns is used as the new role's id, both for NewUser and for the
        /// role-based lookups.
        /// </summary>
        int NewRole(string description) => Exec("INSERT INTO userrole (Description) VALUES (@p0)", description);

        /// <summary>
        /// Saves an active user whose Name equals its Code and whose email is built from the code,
        /// so a test can find the same user by code, by id or by email; SaveUsuario fills UserId on
        /// the object, which the callers read afterwards.
        /// </summary>
        User NewUser(string code, int roleId, string password = "secret")
        {
            var user = new User { Code = code, Name = code, Email = code + "@obra.test", Password = password, RoleId = roleId, Activo = true };
            new UsuarioDAO(Config).SaveUsuario(user);
            return user;
        }

        /// <summary>
        /// Round trip for one account: every lookup path finds the same row, an edit changes it in
        /// place, and a delete removes it.
        /// </summary>
        [Fact]
        public void UserAccountsAreSavedFoundEditedAndDeleted()
        {
            int role = NewRole("Tecnico");
            var user = NewUser("mpuig", role);

            var dao = new UsuarioDAO(Config);
            Assert.Equal("mpuig", dao.GetUserById(user.UserId).Code);
            Assert.Equal(user.UserId, dao.SelectUser("mpuig").UserId);
            // An unknown code gives null rather than an exception.
            Assert.Null(dao.SelectUser("nobody"));
            Assert.True(dao.CheckCodigoExistence("mpuig"));
            Assert.True(dao.CheckUserEmailExistence("mpuig@obra.test"));
            Assert.False(dao.CheckUserEmailExistence("other@obra.test"));
            // Only the one user in the role exists, so the email list has exactly one entry.
            Assert.Equal(new[] { "mpuig@obra.test" }, dao.GetEmailListByUserRole(role));
            // GetAll loads the Role of each user, so its Description can be read without a second
            // query.
            Assert.Equal("Tecnico", dao.GetAll().Single().Role.Description);

            user.Name = "Marta Puig";
            // UserId is already set from the first save, so this save updates the existing row,
            // and the name read back below is the new one.
            Assert.True(new UsuarioDAO(Config).SaveUsuario(user));
            Assert.Equal("Marta Puig", new UsuarioDAO(Config).GetUserById(user.UserId).Name);

            Assert.True(new UsuarioDAO(Config).DeleteUsuario(user.UserId));
            // CheckCurrentUser reports false once the id no longer has a user.
            Assert.False(new UsuarioDAO(Config).CheckCurrentUser(user.UserId));
        }

        /// <summary>
        /// ListAll(null) gives the same ordered user list as GetAll.
        /// </summary>
        [Fact]
        public void ListAllReturnsTheUsersAsGetAllDoes()
        {
            int role = NewRole("Tecnico");
            NewUser("b", role);
            // "b" is saved before "a", so the order checked below comes from the query and not
            // from insertion order.
            NewUser("a", role);

            var users = new UsuarioDAO(Config).ListAll(null);

            Assert.Equal(new[] { "a", "b" }, users.Select(u => u.Code));
        }

        [Fact]
        public void LoginLocksUnlocksAndChangesPasswords()
        {
            NewUser("jvila", NewRole("Tecnico"), "old");
            var dao = new UsuarioDAO(Config);

            // CheckUser returns null for a wrong password and a user object for the right one.
            Assert.Null(dao.CheckUser("jvila", "wrong"));
            Assert.NotNull(dao.CheckUser("jvila", "old"));

            // LockedAccount and UnLockAccount each return true and flip IsLocked, which is read
            // back through a new DAO.
            Assert.True(dao.LockedAccount("jvila"));
            Assert.Equal(true, new UsuarioDAO(Config).SelectUser("jvila").IsLocked);
            Assert.True(dao.UnLockAccount("jvila"));
            Assert.Equal(false, new UsuarioDAO(Config).SelectUser("jvila").IsLocked);

            // A wrong OldPassword makes UpdatePassword return false and leaves "old" in place,
            // which is why the next call with "old" succeeds.
            Assert.False(dao.UpdatePassword(new PasswordUpdate { Codigo = "jvila", OldPassword = "wrong", NewPassword = "new" }));
            Assert.True(dao.UpdatePassword(new PasswordUpdate { Codigo = "jvila", OldPassword = "old", NewPassword = "new" }));
            Assert.NotNull(dao.CheckUser("jvila", "new"));
        }

        [Fact]
        public void PasswordResetNeedsTheMatchingTokenAndClearsIt()
        {
            NewUser("jvila", NewRole("Tecnico"), "old");
            var dao = new UsuarioDAO(Config);
            // UpdateToken stores the token on the user found by email.
            Assert.True(dao.UpdateToken("tok-1", "jvila@obra.test"));

            // ResetPassword returns the number of rows changed: 0 when the token differs, 1 when
            // it matches, and 0 for an empty token even though the stored token is "" after the
            // successful reset.
            Assert.Equal(0, dao.ResetPassword(new PasswordReset { Email = "jvila@obra.test", Token = "tok-2", Password = "new" }));
            Assert.Equal(1, dao.ResetPassword(new PasswordReset { Email = "jvila@obra.test", Token = "tok-1", Password = "new" }));
            Assert.Equal(0, dao.ResetPassword(new PasswordReset { Email = "jvila@obra.test", Token = "", Password = "other" }));

            var user = new UsuarioDAO(Config).SelectUser("jvila");
            Assert.Equal("new", user.Password);
            Assert.Equal("", user.Token);
            // A successful reset sets the password expiry to six months from today.
            Assert.Equal(DateTime.Today.AddMonths(6), user.PasswordExpiryDate);
        }

        /// <summary>
        /// SaveRolePermissions replaces a role's whole permission set, while
        /// SaveGroupRolePermissions replaces only the part that belongs to one group.
        /// </summary>
        [Fact]
        public void RolePermissionsAreReplacedWholeAndByGroup()
        {
            int role = NewRole("Jefe de obra");
            // The two groups are inserted by column position, with no column list.
            Exec("INSERT INTO usergroup VALUES ('Obras'), ('Usuarios')");
            // The ids Exec returns are the permission ids used in the lists below.
            int see = Exec("INSERT INTO permission (Description, GroupName) VALUES ('VerObras', 'Obras')");
            int edit = Exec("INSERT INTO permission (Description, GroupName) VALUES ('EditarObras', 'Obras')");
            int users = Exec("INSERT INTO permission (Description, GroupName) VALUES ('VerUsuarios', 'Usuarios')");
            var dao = new UsuarioDAO(Config);

            Assert.True(dao.SaveRolePermissions(role, new List<int> { see, users }));
            // Second full save: {see, users} becomes {edit, users}, so see is dropped rather than
            // added to.
            Assert.True(dao.SaveRolePermissions(role, new List<int> { edit, users }));
            Assert.Equal(new[] { edit, users }, dao.GetPermissionsForRole(role).OrderBy(p => p));

            // Group-scoped save with the ids as strings: the Obras part goes from {edit} to {see},
            // and VerUsuarios from the other group is kept.
            Assert.True(dao.SaveGroupRolePermissions(role, new List<string> { see.ToString() }, "Obras"));
            Assert.Equal(new[] { see, users }, new UsuarioDAO(Config).GetPermissionsByRoleId(role).OrderBy(p => p));

            dao = new UsuarioDAO(Config);
            // The rows returned carry their Permission, so the description can be read from them.
            Assert.Equal("VerObras", dao.GetPermissionsForGroupByRoleId(role, "Obras").Single().Permission.Description);
            Assert.True(dao.CheckPermissionForRoleIdAndPermitName(role, "VerObras"));
            Assert.False(dao.CheckPermissionForRoleIdAndPermitName(role, "EditarObras"));
            Assert.Equal(new[] { "VerObras", "VerUsuarios" }, dao.GetPermissionsNameListForRole(role).OrderBy(p => p));
            // Obras holds two of the three permissions, and there are two groups and one role in
            // total.
            Assert.Equal(2, dao.GetPermissionsForGroup("Obras").Count);
            Assert.Equal(3, dao.GetPermissions().Count);
            Assert.Equal(2, dao.GetUserGroups().Count);
            Assert.Equal("Jefe de obra", dao.GetUserRoles().Single().Description);
        }

        [Fact]
        public void ActionLogSavesOnlyNewRecords()
        {
            var dao = new ActionsLogDAO(Config);
            dao.SaveActionsLog(new ActionsLog { Category = "Obras", Actions = "Alta", User = 1, UserName = "mpuig", Date = DateTime.Now });
            // A log whose Id is already set is not inserted, so GROUP_CONCAT over the whole table
            // yields just "Alta".
            dao.SaveActionsLog(new ActionsLog { Id = 99, Category = "Obras", Actions = "Ignorada" });

            Assert.Equal("Alta", Scalar("SELECT GROUP_CONCAT(Actions) FROM actionslog"));
        }

        [Fact]
        public void CalendarsAreSavedEditedAndDeleted()
        {
            var dao = new CalendarDAO(Config);
            var calendar = new Calendar { Name = "Catalunya", Type = "R" };
            // saveCalender fills CalendarId, which the edit and the lookup below rely on.
            dao.saveCalender(calendar);
            calendar.Name = "Catalunya 2027";
            new CalendarDAO(Config).editCalender(calendar);
            Assert.Equal("Catalunya 2027", new CalendarDAO(Config).GetCalendar(calendar.CalendarId).Name);
            Assert.Single(new CalendarDAO(Config).GetAll());

            new CalendarDAO(Config).deleteCalender(calendar);
            Assert.Empty(new CalendarDAO(Config).GetAll());
        }

        /// <summary>
        /// Three calendars are chained by ParentId (town → region → state), each with one holiday.
        /// </summary>
        [Fact]
        public void CalendarHolidaysGatherTheParentChain()
        {
            var dao = new CalendarDAO(Config);
            var state = new Calendar { Name = "Estado" };
            dao.saveCalender(state);
            var region = new Calendar { Name = "Catalunya", ParentId = state.CalendarId };
            dao.saveCalender(region);
            var town = new Calendar { Name = "Girona", ParentId = region.CalendarId };
            dao.saveCalender(town);
            var holidays = new CalendarHolidayDAO(Config);
            holidays.saveHoliday(new CalendarHoliday { CalendarId = state.CalendarId, Date = new DateTime(2027, 1, 1), Description = "Año nuevo" });
            holidays.saveHoliday(new CalendarHoliday { CalendarId = region.CalendarId, Date = new DateTime(2027, 9, 11), Description = "Diada" });
            holidays.saveHoliday(new CalendarHoliday { CalendarId = town.CalendarId, Date = new DateTime(2027, 10, 29), Description = "Sant Narcís" });

            dao = new CalendarDAO(Config);
            // GetCalenderWithParent walks up from the given calendar: first the town, then its
            // parent, then the grandparent.
            Assert.Equal(new[] { "Girona", "Catalunya", "Estado" }, dao.GetCalenderWithParent(town.CalendarId).Select(c => c.Name));
            // Holidays for a calendar include those of every ancestor; the test sorts them, so
            // only the set is checked.
            Assert.Equal(new[] { "Año nuevo", "Diada", "Sant Narcís" },
                dao.GetCalenderHolidays(town.CalendarId).Select(h => h.Description).OrderBy(d => d));
            // GetHolidays returns just the calendar's own holiday, without the parents'.
            Assert.Equal("Sant Narcís", new CalendarDAO(Config).GetHolidays(town.CalendarId).Single().Description);
        }

        /// <summary>
        /// Three holidays on days 3, 5 and 6 of one month; the first is renamed before the lookups.
        /// </summary>
        [Fact]
        public void HolidaysAreFoundByRangeAndDayAndDeletedByCalendar()
        {
            var calendar = new Calendar { Name = "Girona" };
            new CalendarDAO(Config).saveCalender(calendar);
            var dao = new CalendarHolidayDAO(Config);
            var first = new CalendarHoliday { CalendarId = calendar.CalendarId, Date = new DateTime(2027, 3, 3), Description = "A" };
            dao.saveHoliday(first);
            dao.saveHoliday(new CalendarHoliday { CalendarId = calendar.CalendarId, Date = new DateTime(2027, 3, 5), Description = "B" });
            dao.saveHoliday(new CalendarHoliday { CalendarId = calendar.CalendarId, Date = new DateTime(2027, 3, 6), Description = "C" });
            first.Description = "A2";
            dao.editHoliday(first);

            dao = new CalendarHolidayDAO(Config);
            // The range is inclusive at both ends: days 3 to 5 give A2 and B but not C on day 6,
            // and the rename is already visible.
            Assert.Equal(new[] { "A2", "B" }, dao.GetCalenderHolidays(new DateTime(2027, 3, 3), new DateTime(2027, 3, 5), calendar.CalendarId).Select(h => h.Description));
            // The day lookup compares dates only, so 15:00 on day 5 still finds B.
            Assert.Equal("B", dao.GetHoliday(calendar.CalendarId, new DateTime(2027, 3, 5, 15, 0, 0)).Description);
            // Day 4 has no holiday, so the result is null, as it is for the unknown id -1 below.
            Assert.Null(dao.GetHoliday(calendar.CalendarId, new DateTime(2027, 3, 4)));
            Assert.Equal("A2", dao.GetHoliday(first.HolidayId).Description);
            Assert.Null(dao.GetHoliday(-1));
            Assert.Equal(3, dao.GetCalenderHolidays(calendar.CalendarId).Count);

            // Deleting one holiday leaves two, and deleting by calendar then removes the rest.
            dao.deleteHoliday(dao.GetHoliday(first.HolidayId));
            Assert.Equal(2, new CalendarHolidayDAO(Config).GetAll().Count);
            new CalendarHolidayDAO(Config).deleteAllHolidaysByCalendar(calendar.CalendarId);
            Assert.Empty(new CalendarHolidayDAO(Config).GetAll());
        }

        /// <summary>Stores the ids as WorkerDAO.SaveWorker stores them on a day row: "3,7,".</summary>
        void UseOnADay(int[] machines, int[] categories)
        {
            // Builds a contractor, one of its workers and a work with the DbTest helpers, so a
            // real day row exists to hold the ids.
            int contractor = NewContractor("Grúas Sur").SubContractorId;
            int worker = NewWorker(contractor, "Pau").WorkerId;
            int work = NewWork("OB1").WorkId;
            // Links the worker to the work with Status 0; the id Exec returns becomes the link id
            // on the day row.
            int workWorker = Exec("INSERT INTO workworker (WorkId, WorkerId, Status) VALUES (@p0, @p1, 0)", work, worker);
            int day = Exec("INSERT INTO dayworkworker (WorkId, PlanDate, WorkWorkerId, Planned) VALUES (@p0, '2027-01-04', @p1, 1)", work, workWorker);
            // SaveWorker writes the machine and category ids onto the given day row; callers pass
            // null for the list they are not testing.
            Assert.True(new WorkerDAO(Config).SaveWorker(new Worker(), machines, categories, day, true));
        }

        [Fact]
        public void CategoriesAreEditedDeletedAndFoundInUse()
        {
            var dao = new CategoryDAO(Config);
            var used = new Category { Name = "Oficial" };
            // CategoryEdit on a category without an id inserts it and fills CategoryId; called
            // with an existing id (below), it renames that category.
            dao.CategoryEdit(used);
            var other = new Category { Name = "Peon" };
            dao.CategoryEdit(other);
            new CategoryDAO(Config).CategoryEdit(new Category { CategoryId = other.CategoryId, Name = "Peón" });
            // Both categories are recorded on one day row, so both count as in use.
            UseOnADay(null, new[] { used.CategoryId, other.CategoryId });

            dao = new CategoryDAO(Config);
            Assert.Equal(new[] { "Oficial", "Peón" }, dao.GetAll().Select(c => c.Name));
            Assert.True(dao.CheckCategoryUse(used.CategoryId));
            Assert.True(new CategoryDAO(Config).CheckCategoryUse(other.CategoryId));
            // No category has id other.CategoryId + 100, so no day row uses it.
            Assert.False(new CategoryDAO(Config).CheckCategoryUse(other.CategoryId + 100));

            // The in-use check does not block this delete; GetCategoryById then gives null.
            new CategoryDAO(Config).CategoryDelete(other.CategoryId);
            Assert.Null(new CategoryDAO(Config).GetCategoryById(other.CategoryId));
        }

        [Fact]
        public void MachinesAreEditedDeletedAndFoundInUse()
        {
            var dao = new MachineDAO(Config);
            var used = new Machine { Code = "M1", Alias = "Grúa" };
            // MachineEdit fills MachineId on insert and updates the row when the id is already
            // set.
            dao.MachineEdit(used);
            var other = new Machine { Code = "M2", Alias = "Bomba" };
            dao.MachineEdit(other);
            new MachineDAO(Config).MachineEdit(new Machine { MachineId = other.MachineId, Code = "M2", Alias = "Bomba de hormigón" });
            // Only the first machine is put on a day, so the second one stays unused.
            UseOnADay(new[] { used.MachineId }, null);

            dao = new MachineDAO(Config);
            // The renamed second machine comes first, so the list is not in insertion order.
            Assert.Equal(new[] { "Bomba de hormigón", "Grúa" }, dao.GetAll().Select(m => m.Alias));
            Assert.True(dao.CheckMachineUse(used.MachineId));
            Assert.False(new MachineDAO(Config).CheckMachineUse(other.MachineId));

            new MachineDAO(Config).MachineDelete(other.MachineId);
            Assert.Null(new MachineDAO(Config).GetMachineById(other.MachineId));
        }

        [Fact]
        public void NotesAreSavedAndFoundByKeyTypeAndDate()
        {
            var dao = new NoteDAO(Config);
            var monday = new Note { KeyId = 7, TypeId = 1, NoteDate = new DateTime(2027, 1, 4), Notes = "Lluvia" };
            // SaveNote fills NoteId on insert.
            dao.SaveNote(monday);
            dao.SaveNote(new Note { KeyId = 7, TypeId = 1, NoteDate = new DateTime(2027, 1, 5), Notes = "Viento" });
            // A note with only NoteId and Notes updates the text and keeps its key, type and date,
            // since the lookup by date below still finds it.
            Assert.True(new NoteDAO(Config).SaveNote(new Note { NoteId = monday.NoteId, Notes = "Lluvia fuerte" }));

            dao = new NoteDAO(Config);
            // The date lookup ignores the time, so 10:30 still finds that day's note.
            Assert.Equal("Viento", dao.GetNoteByKeyType(7, 1, new DateTime(2027, 1, 5, 10, 30, 0)).Notes);
            Assert.Equal("Lluvia fuerte", dao.GetNoteByKeyTypeDate(7, 1, new DateTime(2027, 1, 4)).Notes);
            // Without a date, any note of key 7 and type 1 matches; type 2 has none and gives
            // null.
            Assert.NotNull(dao.GetNoteByKeyType(7, 1));
            Assert.Null(dao.GetNoteByKeyType(7, 2));

            // The two-argument GetNoteByKeyTypeDate reads WorkerNote from the dayworkworker row
            // with that WorkWorkerId and date, and returns the text rather than a Note.
            Exec("INSERT INTO dayworkworker (WorkId, PlanDate, WorkWorkerId, WorkerNote) VALUES (1, '2027-01-04', 12, 'Llega tarde')");
            Assert.Equal("Llega tarde", dao.GetNoteByKeyTypeDate(12, new DateTime(2027, 1, 4)));
            Assert.Null(dao.GetNoteByKeyTypeDate(12, new DateTime(2027, 1, 5)));
        }

        [Fact]
        public void SearchFindsWorksWorkersAndSubcontractorsByPartOfAName()
        {
            NewWork("AB-02");
            new WorkDAO(Config).SaveWork(new Work { Code = "ZZ-1", Alias = "Laboratorio" });
            var contractor = NewContractor("Construcciones Garbí", email: "obra@garbi.test");
            // Updates the contractor with the abbreviation, commercial name, Cif and phone that
            // the subcontractor searches below look for.
            new ContractistesDAO(Config).SubContractorEdit(new SubContractor { SubContractorId = contractor.SubContractorId, Name = contractor.Name, Abbreviation = "CGA", CommercialName = "Garbí SL", Cif = "B1234", ContactPhone = "972 11 22 33", Email = "obra@garbi.test", SubContractorType = 1 });
            NewContractor("Excavaciones Norte");
            NewWorker(contractor.SubContractorId, "Marta", "47111222X");
            NewWorker(contractor.SubContractorId, "Martí", "47999000Y");

            var dao = new IntelligenceSearchDAO(Config);
            // Matching is case-insensitive on part of the alias: "ab" is found in "Laboratorio"
            // and in the alias of the work NewWork made.
            Assert.Equal(new[] { "Laboratorio", "Obra AB-02" }, dao.SearchWorkByName("ab").Select(w => w.Alias));
            // Code search matches only the code, so "ZZ-1" is not returned.
            Assert.Equal("AB-02", dao.SearchWorkByCode("ab").Single().Code);
            // Field "Name" matches part of a worker's name, so "mart" finds both workers.
            Assert.Equal(new[] { "Marta", "Martí" }, dao.SearchAllWorker("mart", "Name").Select(w => w.Names));
            Assert.Equal("Marta", dao.SearchAllWorker("marta", "Name", 1).Single().Names);
            // Field "TN" matches the worker's tax number without regard to case.
            Assert.Equal("Martí", dao.SearchAllWorker("47999000y", "TN", 1).Single().Names);
            // The worker found by tax number carries its SubContractor, whose name can be read
            // directly.
            Assert.Equal("Construcciones Garbí", dao.SearchAllWorker("471", "TN").Single().SubContractor.Name);
            // With a field name it does not recognise, the search returns both workers.
            Assert.Equal(2, dao.SearchAllWorker("x", "other").Count);
            Assert.Equal("CGA", dao.SearchAllSubContractor("garbi.test", "Email").Single().Abbreviation);
            // "97211" matches the stored phone "972 11 22 33", so the spaces in the phone are
            // ignored when matching.
            Assert.Equal("CGA", dao.SearchAllSubContractor("97211", "Phone").Single().Abbreviation);
            Assert.Equal("CGA", dao.SearchAllSubContractor("b12", "TN").Single().Abbreviation);
            // "Name" also searches the commercial name: "garbí sl" does not occur in the
            // contractor's Name but does in CommercialName.
            Assert.Equal("CGA", dao.SearchAllSubContractor("garbí sl", "Name", 1).Single().Abbreviation);
            // An empty text with an unknown field returns both contractors.
            Assert.Equal(2, dao.SearchAllSubContractor("", "other").Count);
        }

        [Fact]
        public void BrandingImagesReplaceTheOldOnesAndLogAFailure()
        {
            // Two temporary folders: source holds the new images and the log, and site is where
            // they are copied to.
            string source = Directory.CreateTempSubdirectory().FullName;
            string site = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(site, "assets", "images"));
            // Each file's content is its own name, so a read of the target shows which source file
            // was copied there.
            foreach (var name in new[] { "fav.png", "bg.png", "logo.png", "nav.png" })
                File.WriteAllText(Path.Combine(source, name), name);
            // ReplaceImageFiles takes the file names to copy from these static GlobalAccess
            // settings.
            GlobalAccess.Favicon = "fav.png";
            GlobalAccess.LoginBackground = "bg.png";
            GlobalAccess.LoginLogo = "logo.png";
            GlobalAccess.NavbarLogo = "nav.png";

            // The navbar logo goes to assets/images/navbar_logo.png and the login background to
            // background.png in the site folder, and each replacement is logged to
            // imagereplacelog.txt in source.
            GlobalAccess.ReplaceImageFiles(source, site);
            Assert.Equal("nav.png", File.ReadAllText(Path.Combine(site, "assets", "images", "navbar_logo.png")));
            Assert.Equal("bg.png", File.ReadAllText(Path.Combine(site, "background.png")));
            Assert.Contains("Navbar Logo Replaced", File.ReadAllText(Path.Combine(source, "imagereplacelog.txt")));

            // Second run with the login logo missing and the navbar image changed.
            File.Delete(Path.Combine(source, "logo.png"));
            File.WriteAllText(Path.Combine(source, "nav.png"), "new");
            GlobalAccess.ReplaceImageFiles(source, site);
            string log = File.ReadAllText(Path.Combine(source, "imagereplacelog.txt"));
            Assert.Contains("Login Background Replaced", log);
            // The log names the missing logo.png, and the background is still reported as
            // replaced.
            Assert.Contains("logo.png", log);
            // navbar_logo.png still holds the first run's content, so the second run did not
            // overwrite it.
            Assert.Equal("nav.png", File.ReadAllText(Path.Combine(site, "assets", "images", "navbar_logo.png")));

            // ApplicationExeDirectory resolves to the folder that holds the rPlanControl.dal
            // assembly.
            Assert.True(File.Exists(Path.Combine(AppSettingsJson.ApplicationExeDirectory(), "rPlanControl.dal.dll")));
        }
    }
}
