/*
 * Round-trips thumbnail settings through storage kept inside a family document. The settings are
 * saved in one committed transaction, and a second storage instance reads them back flagged as an
 * override with every checked field equal. After a reset in another committed transaction, loading
 * gives null.
 */
using Autodesk.Revit.DB;
using GaldaRix.FamilyStorage;
using Xunit;

namespace GaldaRix.Tests
{
    public class FamilySettingsStorageTests
    {
        [Fact]
        public void SettingsSavedInAFamilyLoadUntilReset()
        {
            var family = new Document("Chair.rfa", isFamilyDocument: true);
            var settings = ThumbnailMakerSettingsTests.CustomSettings();

            using (var storage = new GaldaRixFamilySettingsStorage())
            using (var t = new Transaction(family, "Save"))
            {
                t.Start();
                storage.Save(family, settings);
                t.Commit();
            }

            // A new storage instance reads what the first one wrote, so the round trip goes
            // through the family document.
            using (var storage = new GaldaRixFamilySettingsStorage())
            {
                var loaded = storage.TryLoadSettings(family);
                Assert.True(loaded.IsOverride);
                ThumbnailMakerSettingsTests.AssertSameSettings(settings, loaded);

                using (var t = new Transaction(family, "Reset"))
                {
                    t.Start();
                    storage.Reset(family);
                    t.Commit();
                }
                Assert.Null(storage.TryLoadSettings(family));
            }
        }
    }
}
