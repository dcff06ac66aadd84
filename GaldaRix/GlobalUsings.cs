// Usings that files of both parts were written to take for granted. Autodesk.Revit.DB is left out
// on purpose: it would make Color (WPF/Revit) ambiguous; the one DB name those files need is aliased.
global using System;
global using System.Collections.Generic;
global using System.IO;
global using System.Linq;
global using Autodesk.Revit.Attributes;
global using Autodesk.Revit.UI;
global using ElementSet = Autodesk.Revit.DB.ElementSet;
