using System.Linq;
using Autodesk.Revit.DB;

namespace GaldaRix
{
    /// <summary>
    /// Outline helpers that grow one Outline across many geometry objects; a null outline in means
    /// the first valid box creates it.
    /// </summary>
    static class Support
    {
        #region Get Outline from Solid
        /// <summary>
        /// From Revit sdk sample BoundingBoxXYZSample
        /// </summary>
        /// <param name="targetGeoSolid">target solid</param>
        /// <param name="targetOutline">target outline</param>
        /// <returns></returns>
        public static Outline GetOutline(this Solid targetGeoSolid, Outline targetOutline)
        {
            // For a wall, the element's geometry is made of a single solid.
            // This method demonstrates using the bounding box of the target
            // solid to create a visual outline around the element.
            if (targetGeoSolid != null && targetGeoSolid.IsElementGeometry)
            {
                // BoundingBoxXYZ is axis-aligned (or the minimal containing aligned 
                // box given the bounding box Transform). If we need a more precise fit 
                // around the model, we could instead use the solid's faces to provide 
                // an ensemble of Planes bounding the model.

                // solid.GetBoundingBox will get us a box with Min and
                // Max as XYZ points, relative to the bounding box border:
                BoundingBoxXYZ myBBox = targetGeoSolid.GetBoundingBox();
                if (myBBox != null)
                {
                    // Bounding box has a local coordinate transform we need to apply:
                    Transform myTransform = myBBox.Transform;

                    // Enabled is set so the box is treated as active before its corners are read.
                    myBBox.Enabled = true;

                    // Bounding box Min and Max are relative to the transform too:
                    XYZ min = myTransform.OfPoint(myBBox.Min);
                    XYZ max = myTransform.OfPoint(myBBox.Max);

                    // But this approach ignores rotated walls.
                    if (XYZ.IsWithinLengthLimits(min) && XYZ.IsWithinLengthLimits(max))
                    {
                        // First contributing box creates the outline; later boxes only extend it,
                        // so the result is the union of all boxes seen.
                        if (targetOutline == null)
                        {
                            targetOutline = new Outline(min, max);
                        }
                        else
                        {
                            targetOutline.AddPoint(min);
                            targetOutline.AddPoint(max);
                        }
                    }
                }
            }

            // Returns the input outline unchanged when the solid is null, not element geometry, or
            // its box is out of length limits.
            return targetOutline;

        }
        #endregion
        
        /// <summary>
        /// Walks instance geometry recursively, so nested instances contribute their solids too;
        /// other geometry types are skipped.
        /// </summary>
        public static Outline GetOutline(this GeometryInstance geoInstance, Outline targetOutline)
        {
            if (geoInstance != null)
            {
                // The instance geometry comes already placed in model coordinates, so no
                // transform is applied on top of it.
                foreach (GeometryObject geoObject in geoInstance.GetInstanceGeometry())
                {
                    Solid geoSolid = geoObject as Solid;
                    if (geoSolid != null)
                    {
                        targetOutline = geoSolid.GetOutline(targetOutline);
                    }
                    else
                    {
                        GeometryInstance subGeoInstance = geoObject as GeometryInstance;
                        if (subGeoInstance != null)
                        {
                            targetOutline = subGeoInstance.GetOutline(targetOutline);
                        }
                    }

                }

            }
            return targetOutline;
        }

        /// <summary>
        /// Uses the element's box in the given view, so the same element can give different extents
        /// per view; a null view means the model box.
        /// </summary>
        public static Outline GetOutlineFromElement(this Element targetElement, Outline targetOutline, View currentView)
        {
            BoundingBoxXYZ myBBox = targetElement.get_BoundingBox(currentView);
            if (myBBox != null)
            {
                // Bounding box has a local coordinate transform we need to apply:
                Transform t = myBBox.Transform;

                myBBox.Enabled = true;

                // Bounding box Min and Max are relative to the transform too:
                XYZ min = t.OfPoint(myBBox.Min);
                XYZ max = t.OfPoint(myBBox.Max);

                // But this approach ignores rotated walls.
                if (XYZ.IsWithinLengthLimits(min) && XYZ.IsWithinLengthLimits(max))
                {
                    if (targetOutline == null)
                    {
                        targetOutline = new Outline(min, max);
                    }
                    else
                    {
                        targetOutline.AddPoint(min);
                        targetOutline.AddPoint(max);
                    }
                }
            }
            // Null is returned only when the caller passed null and no usable box was found.
            return targetOutline;
        }
    }
}
