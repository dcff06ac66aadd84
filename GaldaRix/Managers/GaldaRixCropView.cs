using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace GaldaRix.Managers
{
    public static class GaldaRixCropView
    {
        /// <summary>
        /// Forces a square crop centred on the current crop region. crop_expand_perc scales the
        /// half-size, so 100 keeps the computed size as it is.
        /// </summary>
        public static void Crop(View view, double crop_expand_perc)
        {
            view.CropBoxVisible = true;
            view.CropBoxActive = true;

            // Only the first loop of the crop shape is used. Points 0 and 2 are taken as opposite
            // corners.
            CurveLoop curveloop = view.GetCropRegionShapeManager().GetCropShape()[0];

            Plane currentPlaneForView = Plane.CreateByNormalAndOrigin(view.ViewDirection, view.Origin);

            double crop_sz = GetCropViewSize(view);

            // The size is a full side, halved here for the half-width: a size of 10 with a value of
            // 110 gives 5.5, so the crop spans 11.
            crop_sz = crop_sz / 2 * (crop_expand_perc / 100.0);

            List<XYZ> pts = new List<XYZ>();

            foreach (var curve in curveloop)
            {
                pts.Add(curve.GetEndPoint(0));
            }

            XYZ v1 = pts[2].Subtract(pts[0]).Multiply(0.5);
            XYZ center = pts[0].Add(v1).Project(currentPlaneForView);
            XYZ offset = view.Origin.Subtract(center);

            // The coordinates are in the crop box's own frame. The ±99999 depth keeps far clipping
            // from cutting off geometry.
            view.CropBox = new BoundingBoxXYZ
            {
                Min = new XYZ(-crop_sz, -crop_sz, -99999).Subtract(offset),
                Max = new XYZ(crop_sz, crop_sz, 99999).Subtract(offset)
            };

            view.CropBoxVisible = false;
        }

        /// <summary>
        /// <para> This method uses all the model geometry in the view to compute the size of a square crop region. </para>
        /// </summary>
        /// <param name="view"> The view to find all model geometry in. </param>
        public static double GetCropViewSize(View view)
        {
            Document document = view.Document;

            List<ElementFilter> lf = new List<ElementFilter>();

            lf.Add(new ElementClassFilter(typeof(FamilyInstance)));
            lf.Add(new ElementClassFilter(typeof(GenericForm)));
            lf.Add(new ElementClassFilter(typeof(CurveElement)));
            lf.Add(new ElementClassFilter(typeof(FilledRegion)));

            LogicalOrFilter orfilter = new LogicalOrFilter(lf);

            // Collect all the family instances and form geometry
            IEnumerable<Element> modelElements = new FilteredElementCollector(document, view.Id)
                .WhereElementIsNotElementType()
                .WherePasses(orfilter)
                .ToElements();

            List<XYZ> all_pts = new List<XYZ>();

            foreach (var element in modelElements)
            {
                var boundingPoints = element.GetBoundingPoints(view);

                if (boundingPoints != null)
                {
                    all_pts.AddRange(boundingPoints);
                }
            }

            // With no points, or only one, there is no extent to measure, so a default size of 1
            // is returned.
            if (all_pts.Count <= 1)
            {
                return 1.0;
            }

            Plane currentPlaneForView = Plane.CreateByNormalAndOrigin(view.ViewDirection, view.Origin);
            XYZ center = all_pts.GetCentroid().Project(currentPlaneForView); // it is more accurate to find the center by the points

            // Sizes are the spread of all points along the view axes, so they hold for an oblique
            // view too.
            double sizeUp = all_pts.Max(p => p.DotProduct(view.UpDirection)) - all_pts.Min(p => p.DotProduct(view.UpDirection));
            double sizeRight = all_pts.Max(p => p.DotProduct(view.RightDirection)) - all_pts.Min(p => p.DotProduct(view.RightDirection));

            // Get the max side to make a square
            double maxSide = sizeUp > sizeRight ? sizeUp : sizeRight;

            // With this we get the corner points of the square
            XYZ p1 = center.Subtract(view.RightDirection.Multiply(maxSide / 2)).Subtract(view.UpDirection.Multiply(maxSide / 2));
            XYZ p2 = center.Add(view.RightDirection.Multiply(maxSide / 2)).Subtract(view.UpDirection.Multiply(maxSide / 2));
            XYZ p3 = center.Subtract(view.RightDirection.Multiply(maxSide / 2)).Add(view.UpDirection.Multiply(maxSide / 2));
            XYZ p4 = center.Add(view.RightDirection.Multiply(maxSide / 2)).Add(view.UpDirection.Multiply(maxSide / 2));

            // Both sides of the constructed square equal maxSide, so this comparison returns
            // maxSide.
            var s1 = p1.DistanceTo(p2);
            var s2 = p3.DistanceTo(p4);
            
            double s3;
            
            if (s2 > s1)
            {
                s3 = s2;
            }
            else
            {
                s3 = s1;
            }

            return s3;
        }
    }

}
