/*
 * Checks that a DAO built from the shared test configuration saves a category, fills in its id,
 * and reads the same name back through another instance.
 */
using rPlanControl.dal.Entities;
using rPlanControl.dal.ManagersDAO;
using Xunit;

namespace rPlanControl.dal.Tests
{
    public class FoundationTests : DbTest
    {
        [Fact]
        public void DaoBuiltFromSettingsSavesARowAndReadsItBack()
        {
            var category = new Category { Name = "Encofrador" };
            new CategoryDAO(Config).CategoryEdit(category);

            var read = new CategoryDAO(Config).GetCategoryById(category.CategoryId);

            Assert.Equal("Encofrador", read.Name);
        }
    }
}
