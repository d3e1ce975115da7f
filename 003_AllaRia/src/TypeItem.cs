using Autodesk.Revit.DB;

namespace AllaRia
{
    /// <summary>
    /// One entry of the type combos in TarrajeoWindow; IsNew marks the "create new" entry, which has no Id.
    /// </summary>
    public class TypeItem
    {
        public string Name { get; set; }
        public ElementId Id { get; set; }
        public bool IsNew { get; set; }
    }
}
