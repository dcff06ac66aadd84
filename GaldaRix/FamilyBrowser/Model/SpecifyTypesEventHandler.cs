/*
 * Runs inside Revit as an external event and loads the family types the user ticked into the open
 * project. For ticked entries in the "Types In Family" group, it opens the family file, deletes
 * every other type, loads the family and closes the file without saving. Each ticked "Types In
 * Catalog" entry is instead loaded by name with LoadFamilySymbol. Both paths read the same
 * SpecifyTypesSingleton view model list and its FamilyPath.
 */
namespace GaldaRix.FamilyBrowser.Model
{
    using System.Windows;

    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.Exceptions;

    using System;
    using System.Linq;


    /// <inheritdoc/>
    public class SpecifyTypesEventHandler : IExternalEventHandler
    {
        /// <summary>
        /// Called by Revit when the external event is raised. RevitApp.Init receives the
        /// UIApplication before any later step reads RevitApp.Doc.
        /// </summary>
        void IExternalEventHandler.Execute(UIApplication app)
        {
            WT.Revit.RevitApp.Init(app);

            // With nothing ticked, the handler stops here, before any document is opened or
            // changed.
            if (!SpecifyTypesSingleton.Instance.ViewModel.ListTypes.Any(x => x.IsChecked))
            {
                MessageBox.Show("Please select a type!");
                return;
            }

            var inFamily = SpecifyTypesSingleton.Instance.ViewModel.ListTypes.Where(x => x.GroupName == "Types In Family").ToList();
            if (inFamily.Any(x => x.IsChecked))
            {
                Document fDoc = WT.Revit.RevitApp.Doc.Application.OpenDocumentFile(SpecifyTypesSingleton.Instance.ViewModel.FamilyPath);
                if (fDoc != null)
                {
                    FamilyManager famMgr = fDoc.FamilyManager;
                    using (Transaction t = new Transaction(fDoc, "Select Types"))
                    {
                        t.Start();
                        // The names to keep come from each entry's "Type Name" value, so every
                        // ticked entry must hold that key.
                        var typesNeedLoad = inFamily.Where(y => y.IsChecked).Select(x => x.ParamValue["Type Name"].ToString()).ToList();
                        foreach (FamilyType ft in famMgr.Types)
                        {
                            string typeName;
                            // A family type whose name is a single space is compared as "Default",
                            // so ticking a "Default" entry keeps that type.
                            if (ft.Name == " ")
                            {
                                typeName = "Default";
                            }
                            else
                            {
                                typeName = ft.Name;
                            }
                            if (typesNeedLoad.Any(x => x.Equals(typeName)))
                            {
                                continue;
                            }
                            {
                                // DeleteCurrentType only removes the current type, so each
                                // unwanted type is made current first.
                                famMgr.CurrentType = ft;
                                famMgr.DeleteCurrentType();
                            }
                        }
                        t.Commit();
                        try
                        {
                            // Loads the trimmed family into the project. Only the three Revit
                            // exceptions below are shown in a message box; any other exception
                            // escapes Execute.
                            fDoc.LoadFamily(WT.Revit.RevitApp.Doc, new LoadFamilyOpts());
                        }
                        catch (ForbiddenForDynamicUpdateException df)
                        {
                            MessageBox.Show(df.Message);
                        }
                        catch (Autodesk.Revit.Exceptions.ArgumentNullException an)
                        {
                            MessageBox.Show(an.Message);
                        }
                        catch (Autodesk.Revit.Exceptions.InvalidOperationException ie)
                        {
                            MessageBox.Show(ie.Message);
                        }
                    }
                };
                // Closing with false discards the deletions, so the family file on disk still has
                // all its types.
                fDoc.Close(false);
            }
            var inCatalog = SpecifyTypesSingleton.Instance.ViewModel.ListTypes.Where(x => x.GroupName == "Types In Catalog").ToList();
            if (inCatalog.Any(x => x.IsChecked))
            {
                foreach (WTFamilyType type in inCatalog.Where(x => x.IsChecked))
                {
                    using (var tran = new Transaction(WT.Revit.RevitApp.Doc, "Add"))
                    {
                        tran.Start();
                        FamilySymbol symbol;
                        var typeName = type.ParamValue["Type Name"].ToString();
                        // Doubled quotes are collapsed before the name is looked up, e.g.
                        // 24""x36"" becomes 24"x36".
                        typeName = typeName.Replace("\"\"", "\"");
                        // Each ticked catalog entry loads just that one type from the file at
                        // FamilyPath, in its own transaction.
                        WT.Revit.RevitApp.Doc.LoadFamilySymbol(SpecifyTypesSingleton.Instance.ViewModel.FamilyPath, typeName, new LoadFamilyOpts(), out symbol);
                        tran.Commit();
                    }
                }
            }

            // After loading, the Project Browser pane is hidden and shown again,
            // SpecifyTypesSingleton.Show is called, and success is reported.
            var projectBrowser = new DockablePane(DockablePanes.BuiltInDockablePanes.ProjectBrowser);
            projectBrowser.Hide();
            projectBrowser.Show();
            SpecifyTypesSingleton.Show();
            MessageBox.Show("Successfully loaded family types into the project");
        }

        /// <summary>
        /// Returns the class name as the handler's name.
        /// </summary>
        string IExternalEventHandler.GetName() => nameof(SpecifyTypesEventHandler);
    }
}
