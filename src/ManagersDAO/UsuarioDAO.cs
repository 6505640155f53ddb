/*
 * Reads and writes users, roles, groups and role-to-permission links through the db context
 * inherited from BaseDAO, using LINQ queries for reads and ExecuteSqlRaw with positional
 * placeholders for account lock, token and password updates. Password reset is a two-step flow:
 * UpdateToken stores a token against an email, then ResetPassword accepts the new password only
 * when the same email and non-empty token match. Role permissions are kept either by wiping and
 * re-adding one group's links or by diffing the stored ids against a requested list. Every method
 * rethrows whatever the database layer raises, so callers see the original exceptions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using MySqlX.XDevAPI.Relational;
using rPlanControl.dal.Entities;
using rPlanControl.dal.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using MySql.Data;
using MySql.Data.MySqlClient;
using Microsoft.Extensions.Configuration;

namespace rPlanControl.dal.ManagersDAO
{
    public class UsuarioDAO : BaseDAO
    {
        public UsuarioDAO(IConfiguration configuration) : base(configuration)
        {
        }

        public List<User> GetAll()
        {
            try
            {
                // Include loads each user's Role with the same query, and rows come back sorted by
                // Code.
                return db.User.Include(m => m.Role).OrderBy(m => m.Code).ToList();

            }
            catch (Exception)
            {
                throw;
            }
        }
        public User GetUserById(int id)
        {
            try
            {
                // Returns null when no user has this id.
                return db.User.Where(u => u.UserId == id).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public bool CheckCodigoExistence(string codigo)
        {
            try
            {
                // True when one or more users already have this code.
                return db.User.Where(m => m.Code == codigo).Count() >= 1;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public bool CheckUserEmailExistence(string email)
        {
            try
            {
                // Matching is done by the database, so case sensitivity follows the column's
                // collation.
                return db.User.Where(m => m.Email == email).Count() >= 1;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public bool CheckPermissionForRoleIdAndPermitName(int roleId, string permissionName)
        {
            try
            {
                // Filters on the related Permission's Description, so the permission is identified
                // by its text rather than its id.
                var rolePermissions = db.RolePermision.Include(m => m.Permission).Where(m => m.RoleId == roleId && m.Permission.Description == permissionName).ToList();
                if (rolePermissions.Count > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public List<int> GetPermissionsByRoleId(int roleid)
        {
            try
            {
                // Runs the same query as GetPermissionsForRole and returns only the permission
                // ids.
                return db.RolePermision.Where(m => m.RoleId == roleid).Select(m => m.PermissionId).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }
        public List<RolePermision> GetPermissionsForGroupByRoleId(int roleid, string groupName)
        {
            try
            {
                // Limits the role's links to permissions whose GroupName matches, with each
                // Permission loaded for the caller.
                return db.RolePermision.Include(m => m.Permission).Where(m => m.RoleId == roleid && m.Permission.GroupName == groupName).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }
        //Verifica el usuario y contraseña
        public User CheckUser(string userName, string password)
        {
            try
            {
                // A user is returned only when both Code and Password match the stored values
                // exactly; otherwise the result is null.
                return db.User.FirstOrDefault(m => m.Code == userName && m.Password == password);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public List<User> ListAll(User usuario)
        {
            try
            {
                // The usuario argument is not read; the result is the full list from GetAll.
                return GetAll();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public User SelectUser(string userName)
        {
            try
            {
                // Matches on Code, the same field CheckUser treats as the user name, and yields
                // null when nothing matches.
                var usuario = db.User.Where(u => u.Code == userName).FirstOrDefault();
                if (usuario != null)
                {
                    return usuario;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        //Bloquear cuenta

        public bool LockedAccount(string codigo)
        {
            try
            {
                // EF Core sends {0} as a parameter; a null code becomes an empty string, so it can
                // only match users whose Code is empty. Returns true when one or more rows
                // changed.
                return db.Database.ExecuteSqlRaw("UPDATE user SET IsLocked = 1 WHERE Code={0}", codigo ?? string.Empty) > 0;
            }
            catch (Exception)
            {
                throw;
            }
        }
        //Desbloquear cuenta
        public bool UnLockAccount(string codigo)
        {
            try
            {
                // Mirror of LockedAccount, setting IsLocked back to 0 for the given code.
                return db.Database.ExecuteSqlRaw("UPDATE user SET IsLocked = 0 WHERE Code = {0}", codigo ?? string.Empty) > 0;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public bool UpdateToken(string Token, string Email)
        {
            try
            {
                string sql = "UPDATE user SET token = {0} where email = {1}";
                // Every user with this email gets the token; the result is true when one or more
                // rows changed.
                return db.Database.ExecuteSqlRaw(sql, Token ?? string.Empty, Email ?? string.Empty) > 0;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public int ResetPassword(PasswordReset reset)
        {
            int result = 0;
            try
            {
                // The Token<>'' condition keeps an empty or null token, which is sent as '', from
                // ever matching, so a reset only succeeds after UpdateToken has stored a real
                // value.
                string sql = "UPDATE user SET Password={0} WHERE Email={1} AND Token={2} AND Token<>''";
                result = db.Database.ExecuteSqlRaw(sql, reset.Password ?? string.Empty, reset.Email ?? string.Empty, reset.Token ?? string.Empty);
                // The cleanup runs only when the password update touched one or more rows; result
                // still holds that count and is what the method returns.
                if (result > 0)
                {
                    string numeroade;
                    string comanda;
                    DateTime currentDate = DateTime.Now;
                    currentDate = currentDate.AddMonths(6);
                    // The expiry is six months from the local clock, formatted as a date string;
                    // for example a reset made on 15 March yields the 15 September date of the
                    // same year.
                    numeroade = currentDate.ToString("yyyy-MM-dd");
                    // The token still holds its old value here because the first statement did not
                    // change it, so this statement matches the same rows, then clears the token so
                    // it cannot be used a second time.
                    comanda = "UPDATE user SET Token='', PasswordExpiryDate={0} WHERE Email={1} AND Token={2}";
                    db.Database.ExecuteSqlRaw(comanda, numeroade, reset.Email ?? string.Empty, reset.Token ?? string.Empty);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        public List<UserRole> GetUserRoles()
        {
            try
            {
                return db.UserRole.ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public List<UserGroup> GetUserGroups()
        {
            try
            {
                return db.UserGroup.ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        //Guardar usuario
        public bool SaveUsuario(User usuario)
        {
            try
            {
                // TrackGraph visits the user and every entity reachable from it, and the state of
                // each node is chosen from the root user's UserId, so related entities become
                // Added or Modified together with the user.
                db.ChangeTracker.TrackGraph(usuario, node =>
                {
                    var entry = node.Entry;
                    // A UserId of zero or less means the user is new and is inserted; any positive
                    // id is treated as an existing row to update.
                    if (usuario.UserId <= 0)
                    {
                        entry.State = EntityState.Added;
                    }
                    else
                    {
                        entry.State = EntityState.Modified;
                    }
                });
                // True when SaveChanges wrote one or more rows.
                return db.SaveChanges() > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public List<Permission> GetPermissions()
        {
            try
            {
                return db.Permission.ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public List<Permission> GetPermissionsForGroup(string groupName)
        {
            try
            {
                return db.Permission.Where(m => m.GroupName == groupName).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public List<int> GetPermissionsForRole(int roleId)
        {
            try
            {
                return db.RolePermision.Where(m => m.RoleId == roleId).Select(m => m.PermissionId).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public List<string> GetPermissionsNameListForRole(int roleId)
        {
            try
            {
                // Returns the Description text of each permission linked to the role, the same
                // text CheckPermissionForRoleIdAndPermitName compares against.
                return db.RolePermision.Include(m => m.Permission).Where(m => m.RoleId == roleId).Select(m => m.Permission.Description).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public bool SaveGroupRolePermissions(int roleId, List<string> permissions, string groupName)
        {
            // Loads only the role's links inside the given group, so links in other groups are
            // left untouched.
            var rolePermissions = db.RolePermision.Include(m => m.Permission).Where(m => m.RoleId == roleId && m.Permission.GroupName == groupName).ToList();
            foreach (var item in rolePermissions)
            {
                db.RolePermision.Remove(item);
                // Each removal is saved on its own, so deletions already made stay committed if a
                // later step throws.
                db.SaveChanges();
            }
            if (permissions.Count > 0)
            {
                foreach (var permission in permissions)
                {
                    // Each string must parse as an integer permission id; int.Parse throws on
                    // anything else, after the group's old links were already deleted.
                    var rolePermision = new RolePermision() { RoleId = roleId, PermissionId = int.Parse(permission) };
                    db.RolePermision.Add(rolePermision);
                    db.SaveChanges();
                }
            }

            return true;
        }

        //Guardar permisos del Rol
        public bool SaveRolePermissions(int roleId, List<int> permissions)
        {
            try
            {
                //Obtener listado de roles previos a la actualización
                List<int> prevRolePermissionIds = db.RolePermision.Where(m => m.RoleId == roleId).Select(m => m.PermissionId).ToList();

                RolePermision rolePermission;

                //Evitamos la actualización si el permiso nuevo se encuentra en el listado anterior
                foreach (var permission in permissions.ToArray())
                {
                    if (prevRolePermissionIds.Contains(permission))
                    {
                        permissions.Remove(permission);
                        // Removes the shared id from the snapshot, leaving there only ids that
                        // must be revoked. For example, stored {1,2,3} and requested {2,4} leave
                        // {1,3} to delete and {4} to add, while 2 is untouched.
                        prevRolePermissionIds.Remove(prevRolePermissionIds.Where(i => i == permission).FirstOrDefault());
                    }
                }

                //Eliminamos los roles a los que se les había dado acceso y se les ha retirado
                foreach (var item in prevRolePermissionIds)
                {
                    // Each revoked link is looked up again by role and permission id, then deleted
                    // and saved individually.
                    var rolePermission_ = db.RolePermision.Where(m => m.RoleId == roleId && m.PermissionId == item).FirstOrDefault();
                    db.RolePermision.Remove(rolePermission_);
                    db.SaveChanges();
                }

                //Agregamos solo permisos nuevos
                foreach (var permission in permissions)
                {
                    // Only ids that were absent before reach this point, so existing links are
                    // never inserted twice.
                    rolePermission = new RolePermision() { RoleId = roleId, PermissionId = permission };
                    db.RolePermision.Add(rolePermission);
                    db.SaveChanges();
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public bool UpdatePassword(PasswordUpdate update)
        {
            try
            {
                string sql;

                // Placeholders are bound by position: {0} is NewPassword, {1} OldPassword, {2}
                // Codigo. The update applies only when the code and the current password both
                // match, and returns false otherwise.
                sql = "UPDATE user SET Password = {0} WHERE Code = {2} AND Password = {1}";
                return db.Database.ExecuteSqlRaw(sql, update.NewPassword ?? string.Empty, update.OldPassword ?? string.Empty, update.Codigo ?? string.Empty) > 0;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public bool DeleteUsuario(int usuarioId)
        {
            try
            {
                // Find first checks entities the context already tracks, then queries by primary
                // key.
                var usuario = db.User.Find(usuarioId);
                // A missing user gives false rather than an exception.
                if (usuario == null) return false;
                db.User.Remove(usuario);
                return db.SaveChanges() > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public bool CheckCurrentUser(int usuarioId)
        {
            try
            {
                // True when a user row with this id exists.
                return db.User.Where(m => m.UserId == usuarioId).FirstOrDefault() != null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public List<string> GetEmailListByUserRole(int userRole)
        {
            try
            {
                // Returns one email per user holding the role, including null emails and repeated
                // addresses.
                return db.User.Where(u => u.RoleId == userRole).Select(u => u.Email).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
