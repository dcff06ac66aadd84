/*
 * Checks the rules that read a family's Revit version and category straight from the file's text,
 * without opening it in Revit. Each test writes a temporary .rfa holding only the fragments those
 * rules look for, asserts what is read back, and deletes the file. Build version strings are read
 * as their eight-digit date. The Family Browser's separate copy of the rules is held to the same
 * results. A file with no numeric version and no category gives -1 and null.
 */
using System.IO;
using Xunit;

namespace GaldaRix.Tests
{
    public class FamilyFileRulesTests
    {
        /// <summary>
        /// The file holds a product-version tag and two category entries. The first has a timestamp
        /// term under a "Revit 2024" scheme, and the second is the grouping category under
        /// adsk:revit:grouping. The asserted category shows the readers take the grouping entry,
        /// not the first one.
        /// </summary>
        private static string FamilyText(string category, string productVersion = "2024")
        {
            // A random file name gives each call its own file, so the two files in the first test
            // do not overwrite each other.
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".rfa");
            File.WriteAllText(path, $"<entry><A:part>\n<A:product-version>{productVersion}</A:product-version>\n</A:part>" +
                "<category><term>2014-03-30T12:18:01+07:00</term><scheme>Revit 2024</scheme></category>" +
                $"<category><term>{category}</term><scheme>adsk:revit:grouping</scheme></category></entry>");
            return path;
        }

        [Fact]
        public void VersionAndCategoryAreReadFromTheFamilyText()
        {
            var furniture = FamilyText("Furniture");
            var genericModels = FamilyText("Generic Models");

            Assert.Equal(2024, Utils.RevitVersion.GetRevitVersionReadingStringFile(furniture));
            Assert.Equal("Furniture", Utils.RevitVersion.GetRevitCategoryReadingStringFile(furniture));
            // A name with a 'd' misses the first pattern and is found by the second.
            Assert.Equal("Generic Models", Utils.RevitVersion.GetRevitCategoryReadingStringFile(genericModels));
            File.Delete(furniture);
            File.Delete(genericModels);
        }

        [Fact]
        public void BuildVersionStringsGiveTheirBuildDate()
        {
            // The product version here is a build string rather than a year. The expected 20190306
            // is its part before the underscore.
            var path = FamilyText("Furniture", "20190306_1515(x64)");

            Assert.Equal(20190306, Utils.RevitVersion.GetRevitVersionReadingStringFile(path));
            Assert.Equal(20190305, Utils.RevitVersion.GetRevitVersionFromBuildVersionString("20190305_1515(x64)"));
            // The Family Browser's own copy of these rules.
            Assert.Equal(20190306, FamilyBrowser.Model.Utils.RevitVersion.GetRevitVersionReadingStringFile(path));
            Assert.Equal(20190305, FamilyBrowser.Model.Utils.RevitVersion.GetRevitVersionFromBuildVersionString("20190305_1515(x64)"));
            File.Delete(path);
        }

        [Fact]
        public void FileWithoutVersionOrCategoryGivesMinusOneAndNull()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".rfa");
            // The product-version tag holds no number, and there is no category element at all.
            File.WriteAllText(path, "<entry><A:product-version>x</A:product-version></entry>");

            // -1 stands for no readable version. The missing grouping category gives null.
            Assert.Equal(-1, Utils.RevitVersion.GetRevitVersionReadingStringFile(path));
            Assert.Null(Utils.RevitVersion.GetRevitCategoryReadingStringFile(path));
            File.Delete(path);
        }
    }
}
