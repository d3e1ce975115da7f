using System;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;

namespace AllaRia
{
    public partial class TarrajeoWindow : Window
    {
        /// <summary>
        /// Only set when a new type is requested and the thickness parsed as a positive number;
        /// otherwise it keeps its previous value.
        /// </summary>
        public double EspesorCm { get; private set; }
        public string MaterialName { get; private set; }
        
        /// <summary>
        /// Null means "create new" was chosen, or nothing was selected when Accept was pressed.
        /// </summary>
        public ElementId SelectedWallTypeId { get; private set; }
        public ElementId SelectedFloorTypeId { get; private set; }

        public TarrajeoWindow(Document doc)
        {
            InitializeComponent();
            
            // Load wall types
            var wallTypes = new FilteredElementCollector(doc)
                .OfClass(typeof(WallType))
                .Cast<WallType>()
                .OrderBy(x => x.Name)
                .ToList();

            // Index 0 is always the "create new" entry, so the default selection asks for
            // thickness and material.
            var wallItems = new System.Collections.Generic.List<TypeItem>();
            wallItems.Add(new TypeItem { Name = "< Crear Nuevo >", IsNew = true });
            foreach (var wt in wallTypes)
            {
                wallItems.Add(new TypeItem { Name = wt.Name, Id = wt.Id, IsNew = false });
            }
            
            CmbWallType.ItemsSource = wallItems;
            // Setting this raises SelectionChanged before the floor combo has items;
            // UpdateTextBoxesState then sees a null floor item and does nothing.
            CmbWallType.SelectedIndex = 0;

            // Load floor types
            var floorTypes = new FilteredElementCollector(doc)
                .OfClass(typeof(FloorType))
                .Cast<FloorType>()
                .OrderBy(x => x.Name)
                .ToList();

            var floorItems = new System.Collections.Generic.List<TypeItem>();
            floorItems.Add(new TypeItem { Name = "< Crear Nuevo >", IsNew = true });
            foreach (var ft in floorTypes)
            {
                floorItems.Add(new TypeItem { Name = ft.Name, Id = ft.Id, IsNew = false });
            }
            
            CmbFloorType.ItemsSource = floorItems;
            CmbFloorType.SelectedIndex = 0;
        }

        private void CmbWallType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateTextBoxesState();
        }

        private void CmbFloorType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateTextBoxesState();
        }

        /// <summary>
        /// The text boxes stay enabled while either combo is on "create new", because one thickness
        /// and material serve both new types.
        /// </summary>
        private void UpdateTextBoxesState()
        {
            var wallItem = CmbWallType.SelectedItem as TypeItem;
            var floorItem = CmbFloorType.SelectedItem as TypeItem;

            if (wallItem != null && floorItem != null)
            {
                bool isCreatingNew = wallItem.IsNew || floorItem.IsNew;
                // Null checks guard against SelectionChanged firing while InitializeComponent is
                // still wiring controls.
                if (TxtEspesor != null) TxtEspesor.IsEnabled = isCreatingNew;
                if (TxtMaterial != null) TxtMaterial.IsEnabled = isCreatingNew;
            }
        }

        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            var wallItem = CmbWallType.SelectedItem as TypeItem;
            var floorItem = CmbFloorType.SelectedItem as TypeItem;

            // Comparing with == false also yields null when the item itself is null.
            SelectedWallTypeId = wallItem?.IsNew == false ? wallItem.Id : null;
            SelectedFloorTypeId = floorItem?.IsNew == false ? floorItem.Id : null;

            bool isCreatingNew = wallItem?.IsNew == true || floorItem?.IsNew == true;
            if (isCreatingNew)
            {
                // Parsing uses the current culture, so the decimal separator follows the user's
                // regional settings.
                if (double.TryParse(TxtEspesor.Text, out double espesor) && espesor > 0)
                {
                    EspesorCm = espesor;
                    MaterialName = TxtMaterial.Text.Trim();

                    // Trim first so a name of only spaces is rejected.
                    if (string.IsNullOrEmpty(MaterialName))
                    {
                        System.Windows.MessageBox.Show("Por favor ingrese un nombre de material válido para el nuevo tipo.");
                        return;
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Por favor ingrese un valor de espesor válido en centímetros.");
                    return;
                }
            }

            // Reached either with valid new-type input or with existing types picked in both
            // combos; the text boxes are then ignored.
            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
