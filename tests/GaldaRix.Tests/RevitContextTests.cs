/*
 * Covers two pieces of Revit context. RevitApp is initialised from the start-up application and
 * exposes its version, and its current document follows whichever UI document is made active.
 * GaldaRixStorage marks a view as a preview view inside a transaction, and fresh storage instances
 * read the mark back only for that view.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GaldaRix.Managers;
using WT.Revit;
using Xunit;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace GaldaRix.Tests
{
    public class RevitContextTests
    {
        [Fact]
        public void StartUpContextGivesTheApplicationAndFollowsTheActiveDocument()
        {
            var uiApplication = new UIApplication(new Application("2024"));

            RevitApp.Init(new UIControlledApplication(uiApplication));
            Assert.Equal("2024", RevitApp.App.VersionNumber);
            // No UI document is active yet, so there is no current document.
            Assert.Null(RevitApp.Doc);

            var project = new Document("Project.rvt", isFamilyDocument: false);
            var view = project.Add(new View());
            uiApplication.ActiveUIDocument = new UIDocument(project);
            // The document is set after Init, yet RevitApp.Doc returns it, so Doc is looked up
            // from the active UI document on each read.
            Assert.Same(project, RevitApp.Doc);
            // Resolving the view's id returns the same view instance that was added to the
            // project.
            Assert.Same(view, view.Id.Element());
        }

        [Fact]
        public void OnlyViewsMarkedAsPreviewViewsReadAsMarked()
        {
            var family = new Document("Chair.rfa", isFamilyDocument: true);
            var preview = family.Add(new View3D());
            var userView = family.Add(new View3D());

            using (var t = new Transaction(family, "Mark"))
            using (var storage = new GaldaRixStorage())
            {
                t.Start();
                storage.SetGaldaRixView(preview, true);
                t.Commit();
            }

            // A separate storage instance is used for each read, so each result comes from the
            // mark saved in the family.
            using (var storage = new GaldaRixStorage())
                Assert.True(storage.GetGaldaRixView(preview));
            using (var storage = new GaldaRixStorage())
                Assert.False(storage.GetGaldaRixView(userView));

            // A storage that has read an unmarked view can still mark one.
            using (var t = new Transaction(family, "Mark again"))
            using (var storage = new GaldaRixStorage())
            {
                t.Start();
                Assert.False(storage.GetGaldaRixView(userView));
                storage.SetGaldaRixView(preview, true);
                t.Commit();
            }
        }
    }
}
