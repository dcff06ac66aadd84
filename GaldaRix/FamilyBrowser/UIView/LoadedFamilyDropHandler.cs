/*
 * Handles a file dropped into the active Revit document from the browser. A family file (.rfa) is
 * opened, and each of its family types becomes an entry; rows of a same-named .txt type catalogue
 * become further entries. A family with exactly one type and no catalogue is loaded and offered
 * for placement at once; otherwise the entries go to the specify-types window. Any other file is
 * opened as a project, and its drafting and rendering views, copyable sheets and schedules are
 * listed, sorted, in the import-views window, which keeps that project open. The constructor
 * refuses files saved in a later Revit version.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Autodesk.Revit.UI;
using GaldaRix.FamilyBrowser.Model;
using WT.Revit;
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;
using System.Windows;
using Autodesk.Revit.Exceptions;
using GaldaRix.FamilyBrowser.ViewModel;
using System.Windows.Documents;
using System.Windows.Controls;
using Autodesk.Revit.UI.Selection;

namespace GaldaRix.FamilyBrowser.UIView
{
    public class LoadedFamilyDropHandler : Autodesk.Revit.UI.IDropHandler
    {
        public string FamilyName { get; set; }
        public string FamilyPath { get; set; }
        /// <summary>
        /// Rebuilt by each Execute on a family file, with the family's own types first and then any
        /// catalogue rows.
        /// </summary>
        public ObservableCollection<WTFamilyType> AllListTypes { get; set; }
        public LoadedFamilyDropHandler(string familyName,string familyFilePath)
        {
            FamilyName = familyName;
            FamilyPath = familyFilePath;

            // The version check runs when the handler is built, so a file from a newer Revit fails
            // at construction rather than when it is dropped.
            BasicFileInfo finfo = BasicFileInfo.Extract(FamilyPath);
            if(finfo.IsSavedInLaterVersion)
            {
                throw new Exception("The file " + familyName + " was saved in a later version of Revit and cannot be retreved in this version");
            }
        }

        public void Execute(UIDocument uidoc, object data)
        {
            string ext = Path.GetExtension(FamilyPath);//获取族文件扩展名

            // The comparison ignores case, so an extension such as ".RFA" is a family too.
            if(ext.Equals(".rfa", StringComparison.OrdinalIgnoreCase))
            {
                ObservableCollection<Dictionary<string, object>> listTypes=new ObservableCollection<Dictionary<string, object>>();
                // Stays null when there is no .txt file or when GetDataFromTxt rejects it. The
                // later checks tell these cases apart from a header-only catalogue, which parses
                // to an empty list.
                ObservableCollection<Dictionary<string, object>> listFamilyTypesParams = null;
                AllListTypes = new ObservableCollection<WTFamilyType>();
                // The family document opened here is closed without saving near the end of this
                // branch, after its types have been read and, on the direct path, loaded.
                Document fileDoc = RevitApp.Doc.Application.OpenDocumentFile(FamilyPath);//打开族文件
                if (fileDoc != null)
                {
                    // The catalogue is the file beside the family with the same base name, e.g.
                    // Door.rfa pairs with Door.txt.
                    string listTypeTextPath = Path.ChangeExtension(FamilyPath, ".txt");
                    if(File.Exists(listTypeTextPath))
                    {
                        listFamilyTypesParams=GetDataFromTxt(listTypeTextPath);//获取关联的txt文件中的族类型参数信息
                    }
                    FamilyManager manager = fileDoc.FamilyManager;//构建FamilyManager
                    // Keyed first by family type name, then by parameter name; the lookup below
                    // uses the same type name as its key.
                    Dictionary<string, Dictionary<string, object>> famParamValue = GetFamilyParamValue(manager);//获取族参数
                    foreach(FamilyType t in manager.Types)//获取族中每一族类型
                    {
                        Dictionary<string, object> listTypePro = new Dictionary<string, object>();
                        // When there is a catalogue with rows, its columns decide which keys every
                        // family type gets, with values read from the family parameter of the same
                        // name; a column with no such parameter gets no value.
                        if (listFamilyTypesParams?.Count > 0)
                        {
                            List<string> keysList = listFamilyTypesParams.First().Keys.ToList();
                            foreach (string k in keysList)
                            {
                                if(k=="Type Name")
                                {
                                    listTypePro.Add(k, t.Name == " " ? "Default" : t.Name);//族中名称有为空的
                                }
                                else
                                {
                                    famParamValue[t.Name].TryGetValue(k, out object value);
                                    listTypePro.Add(k, value);
                                }
                            }
                        }
                        else
                        {
                            listTypePro.Add("Type Name", t.Name == " " ? "Default" : t.Name);
                        }
                        listTypes.Add(listTypePro);
                        // The list is re-sorted after every addition, which gives the same order
                        // as sorting once at the end: by type name, e.g. types B then A end up as
                        // A, B.
                        listTypes = new ObservableCollection<Dictionary<string, object>>(listTypes.OrderBy(d => d.ContainsKey("Type Name") ? d["Type Name"] : null));
                    }

                    foreach(Dictionary<string,object> typeValues in listTypes)
                    {
                        AllListTypes.Add(new WTFamilyType("Types In Family", typeValues));
                    }
                     

                    // Catalogue rows follow the family's own types. A header-only catalogue adds
                    // no entries here but still counts as present at the direct-load check.
                    if (listFamilyTypesParams!=null)
                    {
                        foreach (Dictionary<string, object> typeValues in listFamilyTypesParams)
                        {
                            AllListTypes.Add(new WTFamilyType("Types In Catalog", typeValues));
                        }
                    }
                    
                }
                else
                {
                    throw new Exception("Failed to open the family document.");
                }



                // Direct loading needs both a single family type and no catalogue. One type
                // without a .txt file loads at once, while two types, or one type with a parsed
                // catalogue, open the specify-types window.
                if (listTypes.Count() == 1 && listFamilyTypesParams==null)
                {
                    Family family = fileDoc.LoadFamily(RevitApp.Doc, new LoadFamilyOpts());
                    try
                    {
                        // Placement is requested for the first symbol of the loaded family. If
                        // Revit rejects the request with an ArgumentException and the family is
                        // non-null, a message that loading succeeded is shown instead.
                        RevitApp.UiDoc.PostRequestForElementTypePlacement((family.GetFamilySymbolIds().FirstOrDefault().Element() as FamilySymbol));
                    }
                    catch(Autodesk.Revit.Exceptions.ArgumentException) {
                       if(family != null)
                        {
                            MessageBox.Show("Successfully loaded family types into the project");
                        }
                    }
                }
                else
                {
                    // The singleton view model gets the name, the path and its own collection
                    // copied from AllListTypes, so rebuilding AllListTypes on a later drop does
                    // not change the list the window shows.
                    SpecifyTypesSingleton.Instance.ViewModel.FamilyName=FamilyName;
                    SpecifyTypesSingleton.Instance.ViewModel.FamilyPath=FamilyPath;

                    SpecifyTypesSingleton.Instance.ViewModel.ListTypes= new ObservableCollection<WTFamilyType>(AllListTypes);
                    SpecifyTypesSingleton.Show();
                }
                    
                

                try
                {
                    // Both the direct-load path and the window path reach this close. An
                    // InvalidOperationException from closing is swallowed so the drop still
                    // completes.
                    fileDoc.Close(false);
                }
                catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                {
                    //ignore
                }
            }
            else//族文件中为视图 或 图纸 或明细表
            {
                // Any file that is not .rfa is opened as a project. Only FileNotFoundException is
                // caught; it shows a message and leaves projectDoc null, so nothing further
                // happens.
                Document projectDoc = null;

                try
                {
                    projectDoc = RevitApp.App.OpenDocumentFile(FamilyPath);
                }
                catch (Autodesk.Revit.Exceptions.FileNotFoundException e)
                {
                    MessageBox.Show(e.Message);
                }
                

                List<View> listViews = new List<View>();
                List<ViewSchedule> listSchedules = new List<ViewSchedule>();
                List<ViewSheet> listSheets = new List<ViewSheet>();

                if (projectDoc != null)
                {

                    // Only printable View elements that are not element types are candidates here;
                    // schedules and sheets are also collected separately below.
                    listViews = new FilteredElementCollector(projectDoc)
                        .OfClass(typeof(View))
                        .WhereElementIsNotElementType()
                        .Cast<View>()
                        .Where(view => view.CanBePrinted)
                        .ToList();

                    listSchedules = new FilteredElementCollector(projectDoc).OfClass(typeof(ViewSchedule)).WhereElementIsNotElementType().Cast<ViewSchedule>().ToList();
                    listSheets = new FilteredElementCollector(projectDoc).OfClass(typeof(ViewSheet)).WhereElementIsNotElementType().Cast<ViewSheet>().ToList();

                    // The import window is reset before its view model is filled. The opened
                    // project is handed to that view model rather than closed here, and the import
                    // window's Closed handler runs the view model's close command for it.
                    ImportViewsSingleton.Reset();
                    ImportViewsVM viewmodel = ImportViewsSingleton.Instance.ViewModel;

                    viewmodel.ViewsSource = new ObservableCollection<WTViewInfo>();
                    viewmodel.RevitSourceDocument = projectDoc;

                    // Inside the switch, continue moves on to the next view. As a result, only
                    // drafting views, rendering views and copyable sheets are added from this
                    // loop, and all other view types, schedules included, are skipped.
                    foreach (View v in listViews)
                    {
                        if (v.ViewSpecific)
                        {
                            continue;
                        }

                        switch (v.ViewType)
                        {
                            
                            // Rendering views are listed with the DraftingView type, so they sort
                            // and group together with drafting views.
                            case ViewType.Rendering:
                                {
                                    viewmodel.ViewsSource.Add( new WTViewInfo(v.Name,v.Title,WTViewType.DraftingView,v.Id, v.GetTypeId()));
                                    break;
                                }
                            case ViewType.DraftingView:
                                {
                                    viewmodel.ViewsSource.Add(new WTViewInfo(v.Name, v.Title, WTViewType.DraftingView, v.Id, v.GetTypeId()));
                                    break;
                                }
                            
                            case ViewType.Schedule:
                                {
                                    continue;
                                }
                                case ViewType.ColumnSchedule:
                                {
                                    continue;
                                }
                            case ViewType.CostReport:
                                {
                                    continue;
                                }
                            case ViewType.LoadsReport:
                                {
                                    continue;
                                }
                            case ViewType.PresureLossReport:
                                {
                                    continue;
                                }
                            case ViewType.PanelSchedule:
                                {
                                    continue;
                                }

                            case ViewType.DrawingSheet:
                                {
                                    ViewSheet sheet = v as ViewSheet;
                                    // A sheet is left out when IsSheetCopyable finds a family
                                    // instance or part maker in any view placed on it.
                                    if(!IsSheetCopyable(sheet))
                                    {
                                        continue;
                                    }

                                    // A collector scoped to the sheet's view id returns the
                                    // viewports on that sheet, and their view ids are stored with
                                    // the sheet entry.
                                    List<Viewport> viewPorts = new FilteredElementCollector(projectDoc, v.Id).OfClass(typeof(Viewport)).WhereElementIsNotElementType().Cast<Viewport>().ToList();

                                    viewmodel.ViewsSource.Add(new WTViewInfo(v.Name,v.Title, WTViewType.SheetView, v.Id, v.GetTypeId(),viewPorts
                                        .Select(x => x.ViewId)
                                        .ToList()));
                                    break;
                                }
                            default:
                                {
                                   continue;
                                }
                        }
                    }

                    // Schedules come from their own collector; templates and view-specific
                    // schedules are skipped.
                    foreach (ViewSchedule v in listSchedules)
                    {
                        if (v.IsTemplate)
                        {
                            continue;
                        }
                        if (v.ViewSpecific)
                        {
                            continue;
                        }
                        viewmodel.ViewsSource.Add(new WTViewInfo(v.Name, v.Title, WTViewType.ScheduleView, v.Id, v.GetTypeId()));
                    }



                    // Entries are ordered by their WTViewType value, then by title, and
                    // ViewsFilter starts as a full copy of that ordered list.
                    viewmodel.ViewsSource = new ObservableCollection<WTViewInfo>(viewmodel.ViewsSource.OrderBy(x => x.ViewType).ThenBy(x=>x.Title));
                    viewmodel.ViewsFilter = new ObservableCollection<WTViewInfo>(viewmodel.ViewsSource);
                    viewmodel.ViewFilePath = FamilyPath;
                    ImportViewsSingleton.Show();
                }
            }
        }
        /// <summary>
        /// 检查图纸是否有嵌套族
        /// </summary>
        /// <param name="sheet"></param>
        /// <returns></returns>
        private  bool IsSheetCopyable(ViewSheet sheet)
        {
            // Returns false at the first placed view that shows any FamilyInstance or PartMaker
            // element, so a sheet with no placed views is copyable. A collector given a view id
            // looks only at elements visible in that view.
            IEnumerable<ElementId> ids = sheet.GetAllPlacedViews();
            

            foreach (ElementId id in ids)
            {
                ElementClassFilter famFilter = new ElementClassFilter(typeof(FamilyInstance));
                ElementClassFilter modFilter = new ElementClassFilter(typeof(Autodesk.Revit.DB.PartMaker));
                LogicalOrFilter orClassFilter = new LogicalOrFilter(famFilter, modFilter);

                List<Element> nestedElements = new FilteredElementCollector(sheet.Document, id).WherePasses(orClassFilter).ToList();
                if (nestedElements.Count > 0)
                {
                    return false;
                }
            }
            return true;

        }
        /// <summary>
        /// Builds, for each family type, one value per family parameter, keyed by parameter name.
        /// Dictionary.Add throws on a repeated type name or parameter name.
        /// </summary>
        private Dictionary<string, Dictionary<string, object>> GetFamilyParamValue(FamilyManager famMan)
        {
            Dictionary<string, Dictionary<string, object>> members = new Dictionary<string, Dictionary<string, object>>();
            foreach(FamilyType item in famMan.Types)
            {
                
                Dictionary<string, object> paramWithValues =new Dictionary<string, object>();

                foreach (FamilyParameter param in famMan.Parameters)
                {
                    switch (param.StorageType)
                    {
                        case StorageType.Double:
                            // The display unit is the one whose TypeId matches the parameter's
                            // unit type id. First throws InvalidOperationException if none
                            // matches.
                            var units = UnitUtils.GetAllUnits();
                            var unit = units.First(x => x.TypeId == param.GetUnitTypeId().TypeId);//显示值的单位
                            // value is returned in decimal feet by default
                            if (item.AsDouble(param) != null)
                            {
                                // Converts from Revit's internal units to that unit, e.g. an
                                // internal length of 1.0 foot shown in millimetres becomes 304.8.
                                paramWithValues.Add(param.Definition.Name, UnitUtils.ConvertFromInternalUnits(item.AsDouble(param).Value, unit));
                            }
                            else
                            {
                                paramWithValues.Add(param.Definition.Name, null);
                            }
                            
                            break;
                        case StorageType.Integer:

                            paramWithValues.Add(param.Definition.Name, item.AsInteger(param));

                            break;
                        case StorageType.String:

                            paramWithValues.Add(param.Definition.Name, item.AsString(param));

                            break;
                        case StorageType.ElementId:

                            paramWithValues.Add(param.Definition.Name, item.AsElementId(param));

                            break;
                        // Parameters with no storage get the text N/A, and any other unlisted
                        // storage type gets null.
                        case StorageType.None:
                            paramWithValues.Add(param.Definition.Name, "N/A");
                            break;
                        default:
                            paramWithValues.Add(param.Definition.Name,null);

                            break;
                    }
                }
                members.Add(item.Name, paramWithValues);
            }
            return members;
        }

        /// <summary>
        /// Reads a comma-separated catalogue. The first line holds the headers, the first column is
        /// taken as the type name, and every later line becomes one dictionary of string values.
        /// </summary>
        private ObservableCollection<Dictionary<string,object>> GetDataFromTxt(String filePath)
        {
            string[] lines = File.ReadAllLines(filePath);
            string[] typeParams = lines[0].Split(',');//获取列头字符并分割为字符串数组
            // The first header is replaced by the fixed key Type Name, and each other header keeps
            // only the text before its first ##. For example, headers
            // ,Width##length##millimeters,Height##length##millimeters give the keys Type Name,
            // Width and Height.
            typeParams = typeParams.Skip(1).ToArray();//剔除Type Name列
            Dictionary<string, object> templateProDic = new Dictionary<string, object> { {"Type Name",null } };//具有类型属性的字典
            try
            {
                foreach (string pro in typeParams)//添加类型属性，字段名##类型，字段名##单位
                {
                    string[] parts=pro.Split(new string[] { "##"}, System.StringSplitOptions.None);
                    // A header name repeated in the first line makes Add throw ArgumentException,
                    // which the catch below does not handle.
                    templateProDic.Add(parts[0], null);
                }
            }
            catch (IndexOutOfRangeException)
            {
                Console.WriteLine("Could not parse column header");
                return null;
            }


            
            IEnumerable<string> proLines = lines.Skip(1);
            ObservableCollection<Dictionary<string, object>> listTypes = new ObservableCollection<Dictionary<string, object>>();
            foreach (string line in proLines)
            {
                Dictionary<string, object> proDic = new Dictionary<string, object>(templateProDic);
                string[] proValues = line.Split(',');//获取属性值，放入字符串数组
                // Any row whose comma count does not match the header aborts the whole catalogue
                // with null. For example, with three keys the row W1,900 gives two values and
                // fails, and so does an empty line, which splits into one empty value.
                if (proValues.Length != proDic.Keys.Count)
                {
                    Console.WriteLine($"Wrong number of columns: expected {proDic.Keys.Count + 1}, found {proValues.Length}");
                    return null;
                }

                int column = 0;
                // Values are assigned to the keys by position, in the order the row dictionary
                // lists its keys, and are kept as the raw strings from the file. For example,
                // W1,900,2100 gives Type Name W1, Width 900 and Height 2100.
                foreach (string key in proDic.Keys.ToList())
                {
                    proDic[key] = proValues[column];
                    column++;
                }
                listTypes.Add(proDic);
            }


            // Rows are ordered by their Type Name string, the same way the family's own types are
            // ordered in Execute.
            listTypes = new ObservableCollection<Dictionary<string, object>>(listTypes.OrderBy(d => d.ContainsKey("Type Name") ? d["Type Name"] : null));
            return listTypes;
        }
    }
}
