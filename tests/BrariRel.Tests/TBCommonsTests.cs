/*
 * Checks the file-dialog filter strings and the detection of a project folder's category. A filter
 * has the form "(patterns)|patterns" with the patterns joined by semicolons. A project's category
 * is judged by which files sit in its folder.
 */
using System.IO;
using BrariRel.Contents;
using BrariRel.Object;
using Xunit;

namespace BrariRel.Tests
{
    public class TBCommonsTests
    {
        [Fact]
        public void FiltersListTheExtensionsOfEachKind()
        {
            Assert.Equal("(*.TBC;*.TBM;*.TBT;*.TBMT;*.TBO;*.TBON;*.TBO-L;*.TBO-LN;*.TBO-M;*.TBO-MN)|*.TBC;*.TBM;*.TBT;*.TBMT;*.TBO;*.TBON;*.TBO-L;*.TBO-LN;*.TBO-M;*.TBO-MN",
                TBCommons.GetTBFilter(false));
            // Passing true appends the package extension at the end of the list.
            Assert.EndsWith(";*.TBPK", TBCommons.GetTBFilter(true));
            Assert.Equal("(*.TBCD;*.TBCDN;*.TBPK;*.TBT)|*.TBCD;*.TBCDN;*.TBPK;*.TBT",
                TBCommons.GetTBFilter(new[] { TBOCategory.Media, TBOCategory.Package }, new[] { TBCCategory.Test }));
        }

        [Fact]
        public void ProjectCategoryComesFromItsFiles()
        {
            var tbo = TestData.TempDir();
            // A folder holding Init.CLD is TBO. One holding only x.pdata is TBC, and an empty
            // folder is None.
            File.WriteAllText(Path.Combine(tbo, "Init.CLD"), "");
            File.WriteAllText(Path.Combine(tbo, "x.pdata"), "");
            var tbc = TestData.TempDir();
            File.WriteAllText(Path.Combine(tbc, "x.pdata"), "");

            Assert.Equal(TBCategory.TBO, TBCommons.GetTBCategoryFromProject(tbo));
            Assert.Equal(TBCategory.TBC, TBCommons.GetTBCategoryFromProject(tbc));
            Assert.Equal(TBCategory.None, TBCommons.GetTBCategoryFromProject(TestData.TempDir()));
        }
    }
}
