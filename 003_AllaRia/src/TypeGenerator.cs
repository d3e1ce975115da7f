using System;
using System.Linq;
using Autodesk.Revit.DB;

namespace AllaRia
{
    public static class TypeGenerator
    {
        /// <summary>
        /// Lookup ignores case, so "Yeso" reuses an existing "yeso" material instead of creating a
        /// second one.
        /// </summary>
        public static Material GetOrCreateMaterial(Document doc, string materialName)
        {
            var mat = new FilteredElementCollector(doc)
                .OfClass(typeof(Material))
                .Cast<Material>()
                .FirstOrDefault(m => m.Name.Equals(materialName, StringComparison.OrdinalIgnoreCase));

            if (mat == null)
            {
                ElementId matId = Material.Create(doc, materialName);
                mat = doc.GetElement(matId) as Material;
                // Only newly created materials get the light grey colour; existing ones are left
                // untouched.
                mat.Color = new Color(200, 200, 200);
            }
            return mat;
        }

        /// <summary>
        /// Must run inside an open transaction, since it may duplicate types and create a material.
        /// </summary>
        public static WallType GetOrCreateTarrajeoWallType(Document doc, double espesorCm, string materialName)
        {
            // Conversión a pies de Revit (1 pie = 30.48 cm)
            double espesorPies = espesorCm / 30.48;
            // The name doubles as the lookup key; 1.5 cm with "Yeso" gives "Tarrajeo - Yeso -
            // 1.5cm", so the same inputs return the same type.
            string typeName = $"Tarrajeo - {materialName} - {espesorCm}cm";

            var existingWt = new FilteredElementCollector(doc)
                .OfClass(typeof(WallType))
                .Cast<WallType>()
                .FirstOrDefault(wt => wt.Name.Equals(typeName, StringComparison.OrdinalIgnoreCase));

            if (existingWt != null) return existingWt;

            // Curtain and stacked walls are skipped because only basic walls carry a layered
            // compound structure.
            var baseWt = new FilteredElementCollector(doc)
                .OfClass(typeof(WallType))
                .Cast<WallType>()
                .FirstOrDefault(wt => wt.Kind == WallKind.Basic);

            if (baseWt == null) throw new InvalidOperationException("No se encontró un tipo de muro básico para duplicar.");

            var newWt = baseWt.Duplicate(typeName) as WallType;
            var mat = GetOrCreateMaterial(doc, materialName);

            var compoundStructure = newWt.GetCompoundStructure();
            if (compoundStructure != null)
            {
                var newLayer = new CompoundStructureLayer(
                    espesorPies, 
                    MaterialFunctionAssignment.Finish1, 
                    mat.Id);

                // All layers copied from the base type are replaced; the result is one Finish1
                // layer, e.g. 1.5 cm becomes about 0.0492 ft.
                compoundStructure.SetLayers(new System.Collections.Generic.List<CompoundStructureLayer> { newLayer });
                newWt.SetCompoundStructure(compoundStructure);
            }

            return newWt;
        }

        public static FloorType GetOrCreateTarrajeoFloorType(Document doc, double espesorCm, string materialName)
        {
            double espesorPies = espesorCm / 30.48;
            string typeName = $"Tarrajeo Losa - {materialName} - {espesorCm}cm";

            var existingFt = new FilteredElementCollector(doc)
                .OfClass(typeof(FloorType))
                .Cast<FloorType>()
                .FirstOrDefault(ft => ft.Name.Equals(typeName, StringComparison.OrdinalIgnoreCase));

            if (existingFt != null) return existingFt;

            // Any floor type serves as the base, since its whole layer list is replaced below.
            var baseFt = new FilteredElementCollector(doc)
                .OfClass(typeof(FloorType))
                .Cast<FloorType>()
                .FirstOrDefault();

            if (baseFt == null) throw new InvalidOperationException("No se encontró un tipo de suelo para duplicar.");

            var newFt = baseFt.Duplicate(typeName) as FloorType;
            var mat = GetOrCreateMaterial(doc, materialName);

            var compoundStructure = newFt.GetCompoundStructure();
            if (compoundStructure != null)
            {
                var newLayer = new CompoundStructureLayer(
                    espesorPies, 
                    MaterialFunctionAssignment.Finish1, 
                    mat.Id);

                compoundStructure.SetLayers(new System.Collections.Generic.List<CompoundStructureLayer> { newLayer });
                newFt.SetCompoundStructure(compoundStructure);
            }

            return newFt;
        }
    }
}
