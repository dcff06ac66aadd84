/*
 * Extension helpers for reading values from XML nodes and for Revit point and element geometry.
 * The attribute readers go through a first-match child lookup, so a missing child or attribute
 * becomes an empty string and then a typed default: 0, false, or a default the caller gives. The
 * geometry helpers do XYZ arithmetic, find the open UI view for a view, and build boxes from an
 * element's solid and instance geometry or from its view bounding box. No method keeps state.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Command = Autodesk.Revit.UI.TaskDialogCommonButtons;
using RDB = Autodesk.Revit.DB;

namespace GaldaRix
{
    public static class Extensions
    {
        public static XmlNode LookUpNode(this XmlNode targetNode, string targetName)
        {
            // Only direct children are checked, by exact case-sensitive Name. The first match
            // wins, so later siblings with the same name are never read.
            if (!targetNode.HasChildNodes) return null;
            foreach (XmlNode childNode in targetNode.ChildNodes)
            {
                if (childNode.Name == targetName)
                {
                    return childNode;
                }
            }
            return null;
        }

        public static string GetValueFromChildNode(this XmlNode targetNode, string targetChildNodeName, string targetAttributeName)
        {
            var childNode = targetNode.LookUpNode(targetChildNodeName);
            // A missing child and a missing attribute both give an empty string, so callers cannot
            // tell them apart from an attribute set to "".
            if (childNode == null) return string.Empty;
            var attribute = childNode.Attributes.GetNamedItem(targetAttributeName);
            if (attribute == null) return string.Empty;
            return attribute.Value;
        }

        public static int GetValueFromChildNodeAsInt(this XmlNode targetNode, string targetChildNodeName, string targetAttributeName)
        {
            int result = 0;
            // TryParse leaves result at 0 on failure, so "abc", "" and a missing attribute all
            // read as 0. Parsing follows the current culture.
            int.TryParse(targetNode.GetValueFromChildNode(targetChildNodeName, targetAttributeName), out result);
            return result;
        }

        public static double GetValueFromChildNodeAsDouble(this XmlNode targetNode, string targetChildNodeName, string targetAttributeName)
        {
            double result = 0;
            // Parsing uses the current culture, so whether "1.5" or "1,5" parses depends on it;
            // failure gives 0.
            double.TryParse(targetNode.GetValueFromChildNode(targetChildNodeName, targetAttributeName), out result);
            return result;
        }

        public static bool GetValueFromChildNodeAsBool(this XmlNode targetNode, string targetChildNodeName, string targetAttributeName, bool defaultValue = false)
        {
            var val = targetNode.GetValueFromChildNode(targetChildNodeName, targetAttributeName);
            // "1" and "true" in any letter case give true, and "0" and "false" give false. Any
            // other text, including empty or "yes", returns defaultValue.
            if (val == "1" || val.ToLower() == "true") return true;
            if (val == "0" || val.ToLower() == "false") return false;
            return defaultValue;
        }

        public static IList<XmlNode> GetNodeListByName(this XmlNode targetNode, string targetName)
        {
            // Unlike LookUpNode, this returns every matching direct child, and an empty list
            // rather than null when none match.
            IList<XmlNode> nodes = new List<XmlNode>();
            if (!targetNode.HasChildNodes) return nodes;
            foreach (XmlNode childNode in targetNode.ChildNodes)
            {
                if (childNode.Name == targetName)
                {
                    nodes.Add(childNode);
                }
            }

            return nodes;
        }

        public static UIView GetCorrespondingUIView(this View targetView)
        {
            var uidoc = new UIDocument(targetView.Document);
            var activeUIViews = uidoc.GetOpenUIViews();
            // Only views open in a window are listed, so the result is null when the view is not
            // open.
            return activeUIViews.Where(v => v.ViewId == targetView.Id).FirstOrDefault();
        }

        public static XYZ Clone(this XYZ point)
        {
            return new XYZ(point.X, point.Y, point.Z);
        }

        public static XYZ Project(this XYZ point, Plane plane)
        {
            // The distance is signed, so a point on either side moves onto the plane. With origin
            // (0,0,0), normal (0,0,1) and point (1,2,5), d is 5 and the result is (1,2,0).
            var d = point.DistanceTo(plane);
            return point.Subtract(plane.Normal.Multiply(d));
        }

        public static XYZ MidPointTo(this XYZ a, XYZ b)
        {
            // Half the vector from a to b is added to a, so (0,0,0) and (2,4,6) give (1,2,3).
            var delta = b.Subtract(a).Multiply(0.5);
            return a.Add(delta);
        }

        public static double DistanceTo(this XYZ point, Plane plane)
        {
            // The result is positive on the side the normal points to and negative on the other.
            // (0,0,-3) against the XY plane with normal (0,0,1) gives -3.
            return point.Subtract(plane.Origin).DotProduct(plane.Normal);
        }

        // 입력 받은 point의 z값을 0으로 설정
        public static XYZ Flatten(this XYZ point)
        {
            return new XYZ(point.X, point.Y, 0);
        }

        /// <summary>
        /// Only solids and geometry instances add to the outline. Other geometry objects are
        /// skipped. Returns null when the element has no geometry in the view, or none of these.
        /// </summary>
        public static BoundingBoxXYZ GetGeometryBoundingBox(this Element element, View view)
        {
            GeometryElement elementGeometry =
                element.get_Geometry(new Options() { View = view });
            if (elementGeometry == null)
            {
                return null;
            }
            // The first box found starts the outline, so it fits the geometry alone.
            Outline outline = null;

            foreach (GeometryObject obj in elementGeometry)
            {
                if (obj is Solid)
                {
                    // The running outline is passed in and replaced by the returned one.
                    outline = Support.GetOutline(obj as Solid, outline);
                }
                else if (obj is GeometryInstance)
                {
                    outline = Support.GetOutline(obj as GeometryInstance, outline);
                }
            }

            if (outline == null)
            {
                return null;
            }

            return new BoundingBoxXYZ()
            {
                Min = outline.MinimumPoint, Max = outline.MaximumPoint
            };
        }

        public static XYZ GetCentroid(this List<XYZ> points)
        {
            var x = 0.0;
            var y = 0.0;
            var z = 0.0;
            foreach (var point in points)
            {
                x += point.X;
                y += point.Y;
                z += point.Z;
            }

            // (0,0,0), (2,0,0) and (1,3,0) give (1,1,0). An empty list divides 0 by 0, so each
            // coordinate is NaN.
            return new XYZ(x / points.Count, y / points.Count, z / points.Count);
        }

        public static List<XYZ> GetBoundingPoints(this Element element, View view)
        {
            BoundingBoxXYZ boundingBox = element.get_BoundingBox(view);

            if (boundingBox == null)
            {
                return null;
            }

            XYZ p1, p2, p3, p4, p5, p6;

            // p1 to p3 are the remaining bottom corners at Min.Z, and p4 to p6 are the top corners
            // at Max.Z. The list holds the four bottom corners first, then the four top corners.
            p1 = new XYZ(boundingBox.Min.X, boundingBox.Max.Y, boundingBox.Min.Z);
            p2 = new XYZ(boundingBox.Max.X, boundingBox.Min.Y, boundingBox.Min.Z);
            p3 = new XYZ(boundingBox.Max.X, boundingBox.Max.Y, boundingBox.Min.Z);

            p4 = new XYZ(p1.X, p1.Y, boundingBox.Max.Z);
            p5 = new XYZ(p2.X, p2.Y, boundingBox.Max.Z);
            p6 = new XYZ(boundingBox.Min.X, boundingBox.Min.Y, boundingBox.Max.Z);

            return new List<XYZ>()
            {
                boundingBox.Min, p1, p2, p3,
                boundingBox.Max, p4, p5, p6
            };
        }
    }
}
