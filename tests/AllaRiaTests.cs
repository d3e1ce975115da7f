/*
 * Tests run TypeGenerator, HoleCutter and WarningSwallower against models opened through
 * RevitHost. The type tests check each generated type's name, its single finish layer and
 * material, and that a second call returns the same element rather than a copy. The hole tests
 * place family instances on a host wall and read back the openings cut in a separate finish wall.
 * Widths are given in centimetres and compared in feet, dividing by 30.48.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AllaRia;
using Autodesk.Revit.DB;
using Xunit;

namespace ValdaDor.Tests;

public class AllaRiaTests
{
    /// <summary>
    /// xUnit builds a new class instance for every test, so each test gets a freshly opened model
    /// and sees none of the others' types, materials or openings.
    /// </summary>
    readonly Document doc = RevitHost.OpenModel().Document;

    [Fact]
    public void WallTypeIsDuplicatedFromABasicTypeWithOneFinishLayerAndFoundAgain()
    {
        // The thickness 1.5 is in centimetres and appears unchanged in the type name below.
        WallType type = TypeGenerator.GetOrCreateTarrajeoWallType(doc, 1.5, "Yeso");

        Assert.Equal("Tarrajeo - Yeso - 1.5cm", type.Name);
        var layer = Assert.Single(type.GetCompoundStructure().GetLayers());
        Assert.Equal(MaterialFunctionAssignment.Finish1, layer.Function);
        // 1.5 cm / 30.48 cm per foot ≈ 0.0492 ft, compared to 12 decimal places.
        Assert.Equal(1.5 / 30.48, layer.Width, 12);
        var material = (Material)doc.GetElement(layer.MaterialId);
        Assert.Equal("Yeso", material.Name);
        Assert.Equal((200, 200, 200), (material.Color.Red, material.Color.Green, material.Color.Blue));

        // A repeat call with the same thickness and material must find the existing type and must
        // not create a second "Yeso" material.
        Assert.Same(type, TypeGenerator.GetOrCreateTarrajeoWallType(doc, 1.5, "Yeso"));
        Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(Material)), m => m.Name == "Yeso");
    }

    [Fact]
    public void MaterialWhoseNameDiffersOnlyInCaseIsReusedUntouched()
    {
        // The material exists beforehand with a lower-case name and no colour, so the lookup must
        // match names regardless of case.
        var yeso = (Material)doc.GetElement(Material.Create(doc, "yeso"));

        WallType type = TypeGenerator.GetOrCreateTarrajeoWallType(doc, 2, "Yeso");

        Assert.Same(yeso, doc.GetElement(type.GetCompoundStructure().GetLayers()[0].MaterialId));
        // The reused material keeps its null colour, so the 200,200,200 grey is set only on
        // materials the generator creates itself.
        Assert.Null(yeso.Color);
    }

    [Fact]
    public void WithoutABasicWallTypeNoTypeIsCreated()
    {
        var onlyCurtain = new Document();
        // A document whose only wall type is a curtain type has no basic type to duplicate.
        _ = new WallType(onlyCurtain, "Muro cortina") { Kind = WallKind.Curtain };

        Assert.Throws<InvalidOperationException>(() => TypeGenerator.GetOrCreateTarrajeoWallType(onlyCurtain, 1.5, "Yeso"));
    }

    [Fact]
    public void FloorTypeIsCreatedOnce()
    {
        FloorType type = TypeGenerator.GetOrCreateTarrajeoFloorType(doc, 1.5, "Yeso");

        // Floor types use the "Tarrajeo Losa" prefix instead of "Tarrajeo".
        Assert.Equal("Tarrajeo Losa - Yeso - 1.5cm", type.Name);
        Assert.Equal(1.5 / 30.48, Assert.Single(type.GetCompoundStructure().GetLayers()).Width, 12);
        Assert.Same(type, TypeGenerator.GetOrCreateTarrajeoFloorType(doc, 1.5, "Yeso"));
    }

    [Fact]
    public void OneOpeningIsCutPerDoorWindowAndGenericModelOverItsProjectedRectangle()
    {
        var walls = new FilteredElementCollector(doc).OfClass(typeof(Wall)).Cast<Wall>().ToList();
        Wall host = walls[0], finish = walls[1];
        // Each expected rectangle is the projected one moved by the transform, x + 1 and z + 0.5,
        // and lying at y = 1: this door, x 2..5 and z 0..7, becomes 3..6 and 0.5..7.5.
        Insert(BuiltInCategory.OST_Doors, host, new Solid(Rectangle(2, 5, 0, 7)));
        // The instance translation applies first, moving x 0..4 and z 0..3 to 10..14 and 3..6; the
        // cut transform then gives 11..15 and 3.5..6.5.
        Insert(BuiltInCategory.OST_Windows, host, new GeometryInstance(new GeometryElement(new Solid(Rectangle(0, 4, 0, 3))), Transform.CreateTranslation(new XYZ(10, 0, 3))));
        Insert(BuiltInCategory.OST_GenericModel, host, new Solid(Rectangle(16, 18, 1, 2)));
        // The expected list has no entry for this 0.1-wide door.
        Insert(BuiltInCategory.OST_Doors, host, new Solid(Rectangle(8, 8.1, 0, 7)));
        // Furniture is not among the cut categories, so it adds no opening.
        Insert(BuiltInCategory.OST_Furniture, host, new Solid(Rectangle(1, 3, 0, 3)));

        HoleCutter.ForceCutHoles(doc, host, finish, new XYZ(0, 1, 0), new XYZ(1, 0, 0), Transform.CreateTranslation(new XYZ(1, 0, 0.5)));

        // The flags ask only for rectangular openings, leaving out shadows and embedded walls.
        var openings = finish.FindInserts(true, false, false, false).Select(id => (Opening)doc.GetElement(id));
        Assert.Equal(
            new[] { "3,1,0.5 6,1,7.5", "11,1,3.5 15,1,6.5", "17,1,1.5 19,1,2.5" },
            openings.Select(o => string.Join(" ", o.BoundaryRect.Select(p => $"{p.X:0.###},{p.Y:0.###},{p.Z:0.###}"))));
    }

    [Fact]
    public void InsertsOfAHostWallInALinkedModelAreReadFromThatModel()
    {
        // The host wall and its door live in a second model, while the finish wall lives in doc.
        Document linked = RevitHost.OpenModel().Document;
        Wall host = new FilteredElementCollector(linked).OfClass(typeof(Wall)).Cast<Wall>().First();
        Wall finish = new FilteredElementCollector(doc).OfClass(typeof(Wall)).Cast<Wall>().First();
        _ = new FamilyInstance(linked, BuiltInCategory.OST_Doors, host, new GeometryElement(new Solid(Rectangle(2, 5, 0, 7))));

        // The single opening found proves the door was read from the host's own model, not from
        // doc.
        HoleCutter.ForceCutHoles(doc, host, finish, new XYZ(0, 0, 0), new XYZ(1, 0, 0), Transform.Identity);

        Assert.Single(finish.FindInserts(true, false, false, false));
    }

    [Fact]
    public void WarningSwallowerDeletesWarningsAndKeepsErrors()
    {
        var error = new FailureMessageAccessor(FailureSeverity.Error);
        // The error sits between two warnings, so deleting the warnings must not skip or remove
        // it.
        var failures = new FailuresAccessor(new[] { new FailureMessageAccessor(FailureSeverity.Warning), error, new FailureMessageAccessor(FailureSeverity.Warning) });

        Assert.Equal(FailureProcessingResult.Continue, new WarningSwallower().PreprocessFailures(failures));
        Assert.Same(error, Assert.Single(failures.GetFailureMessages()));
    }

    /// <summary>
    /// The instance is created only for its effect on the model; the discarded result is never
    /// used.
    /// </summary>
    void Insert(BuiltInCategory category, Wall host, GeometryObject geometry) => _ = new FamilyInstance(doc, category, host, new GeometryElement(geometry));

    /// <summary>A vertical face in the plane y = 0, from x0 to x1 along X and z0 to z1 up.</summary>
    static Face Rectangle(double x0, double x1, double z0, double z1)
        => new Face(new XYZ(x0, 0, z0), new XYZ(x1, 0, z0), new XYZ(x1, 0, z1), new XYZ(x0, 0, z1));
}
