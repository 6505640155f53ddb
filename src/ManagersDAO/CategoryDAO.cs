/*
 * Manages Category rows: listing them by name, creating or renaming them in one method, deleting,
 * and fetching by id. CheckCategoryUse uses raw SQL against the context's own connection to test
 * whether any dayworkworker row still lists a category id in its comma-separated Categories
 * column. CategoryEdit chooses between insert and update from whether CategoryId is 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using rPlanControl.dal.Entities;

namespace rPlanControl.dal.ManagersDAO
{
    public class CategoryDAO : BaseDAO
    {
        public CategoryDAO(IConfiguration configuration) : base(configuration)
        {
        }
        
        public List<Category> GetAll()
        {
            try
            {
                return db.Category.OrderBy(m => m.Name).ToList();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public void CategoryEdit(Category category)
        {
            try
            {
                // A CategoryId of 0 means the category is new and is inserted. Any other id is
                // treated as an existing row to rename.
                if (category.CategoryId == 0)
                {
                    db.Add(category);
                }
                else
                {
                    // Only Name is copied onto the tracked entity, and change tracking writes it
                    // on SaveChanges. If no row has this id, editCat is null and the assignment
                    // throws.
                    var editCat = db.Category.Where(m => m.CategoryId == category.CategoryId).SingleOrDefault();
                    editCat.Name = category.Name;
                }
                
                db.SaveChanges();
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        public void CategoryDelete(int Id)
         {
            
            try
            {
                // First throws when no category has this id, so the delete never runs for an
                // unknown id.
                var categories = db.Category.First(x => x.CategoryId == Id);
                db.Category.Remove(categories);
                db.SaveChanges();

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public bool CheckCategoryUse(int Id)
        {
            try
            {
                bool hasCategory = false;
                // The four patterns match the id as a middle, sole, first or last item of the
                // comma list. For id 3, "1,3,5", "3", "5,3" and "3,5" all match, but "13,5" does
                // not, because each pattern requires a comma boundary.
                string query = "SELECT * FROM syvinor.dayworkworker where Categories like CONCAT('%,', @id, ',%') or Categories like @id or Categories like CONCAT('%,', @id) or Categories like CONCAT(@id, ',%') ; ";
                var connection = db.Database.GetDbConnection();
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = query;
                    var idParameter = command.CreateParameter();
                    idParameter.ParameterName = "@id";
                    // The id is passed as text, so CONCAT builds string patterns from it.
                    idParameter.Value = Id.ToString();
                    command.Parameters.Add(idParameter);
                    // HasRows reports whether at least one row matched. No row is actually read.
                    hasCategory = command.ExecuteReader().HasRows;
                }
                connection.Close();

                return hasCategory;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public Category GetCategoryById(int Id)
        {
            try
            {
                return db.Category.FirstOrDefault(m => m.CategoryId == Id);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
