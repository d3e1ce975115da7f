/*
 * Sizes openings in a finish wall from the doors, windows and generic models hosted by another
 * wall. ForceCutHoles picks each qualifying insert and has ProcessGeometry measure its fine-detail
 * geometry. ProcessGeometry measures every mesh vertex along wallDir and vertically from
 * faceOrigin, widening shared min/max extents passed by ref. ForceCutHoles turns that rectangle
 * back into two corner points and cuts it in the finish wall.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace AllaRia
{
    public static class HoleCutter
    {
        // Hacer Huecos Forzados
        public static void ForceCutHoles(Document doc, Wall hostWall, Wall finishWall, XYZ faceOrigin, XYZ wallDir, Transform linkTransform)
        {
            // Returns without work when a wall or the direction is missing.
            if (hostWall == null || finishWall == null || wallDir == null)
                return;

            // Flags ask for rectangular openings but not shadows, embedded walls or shared
            // embedded inserts.
            ICollection<ElementId> inserts = hostWall.FindInserts(true, false, false, false);

            foreach (ElementId insertId in inserts)
            {
                // Resolved through the host wall's own document, which is not necessarily doc.
                Element insertElem = hostWall.Document.GetElement(insertId);
                if (insertElem is FamilyInstance fi && 
                    (insertElem.Category?.Id.Value == (int)BuiltInCategory.OST_Doors || 
                     insertElem.Category?.Id.Value == (int)BuiltInCategory.OST_Windows || 
                     insertElem.Category?.Id.Value == (int)BuiltInCategory.OST_GenericModel))
                {
                    // Sentinels that any measured vertex replaces; hasPoints records whether one
                    // was seen.
                    double minX = double.MaxValue;
                    double maxX = double.MinValue;
                    double minZ = double.MaxValue;
                    double maxZ = double.MinValue;
                    bool hasPoints = false;

                    Autodesk.Revit.DB.Options opt = new Autodesk.Revit.DB.Options { DetailLevel = ViewDetailLevel.Fine };
                    GeometryElement geomElem = fi.get_Geometry(opt);

                    ProcessGeometry(geomElem, linkTransform, faceOrigin, wallDir, ref minX, ref maxX, ref minZ, ref maxZ, ref hasPoints);

                    if (hasPoints)
                    {
                        double openingWidth = maxX - minX;
                        double openingHeight = maxZ - minZ;
                        // Skips slivers: with Revit's internal feet, an extent of 0.05 in either
                        // direction cuts nothing.
                        if (openingWidth > 0.1 && openingHeight > 0.1)
                        {
                            // With minX 1, maxX 4, minZ 0 and maxZ 7, corners sit 1 and 4 along
                            // wallDir from faceOrigin, at heights 0 and 7.
                            XYZ pointStart = faceOrigin + wallDir * minX + XYZ.BasisZ * minZ;
                            XYZ pointEnd = faceOrigin + wallDir * maxX + XYZ.BasisZ * maxZ;
                            try
                            {
                                // A failed opening is swallowed so the remaining inserts are still
                                // processed.
                                doc.Create.NewOpening(finishWall, pointStart, pointEnd);
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        private static void ProcessGeometry(GeometryElement geomElem, Transform linkTransform, XYZ faceOrigin, XYZ wallDir, 
            ref double minX, ref double maxX, ref double minZ, ref double maxZ, ref bool hasPoints)
        {
            if (geomElem == null) return;

            foreach (GeometryObject obj in geomElem)
            {
                if (obj is GeometryInstance gi)
                {
                    // Nested family geometry is walked recursively into the same extents.
                    ProcessGeometry(gi.GetInstanceGeometry(), linkTransform, faceOrigin, wallDir, ref minX, ref maxX, ref minZ, ref maxZ, ref hasPoints);
                }
                else if (obj is Solid solid && solid.Faces.Size > 0)
                {
                    foreach (Face f in solid.Faces)
                    {
                        // Triangulating lets curved faces contribute vertices too.
                        Mesh mesh = f.Triangulate();
                        if (mesh == null) continue;
                        foreach (XYZ v in mesh.Vertices)
                        {
                            // Each vertex is mapped by linkTransform before being measured against
                            // faceOrigin.
                            XYZ vGlobal = linkTransform.OfPoint(v);
                            XYZ fromFaceOrigin = vGlobal - faceOrigin;
                            double xx = fromFaceOrigin.DotProduct(wallDir);
                            double zz = fromFaceOrigin.DotProduct(XYZ.BasisZ);
                            if (xx < minX) minX = xx;
                            if (xx > maxX) maxX = xx;
                            if (zz < minZ) minZ = zz;
                            if (zz > maxZ) maxZ = zz;
                            hasPoints = true;
                        }
                    }
                }
            }
        }
    }
}
