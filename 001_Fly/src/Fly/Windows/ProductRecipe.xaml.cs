/*
 * Adds ingredient lines to the recipe grid of the ProductDataControl held in ParentRef. Add checks
 * the item name, requires a non-zero pack or unit count and looks the item up. It then adds the
 * new line's cost to the recipe's current total and rejects the line if the result would exceed
 * the parent's sales price. Otherwise it writes the new total back to the parent, appends a grid
 * row and resets the inputs. Picking an item locks Units when the item has a single part.
 */
using Privemex.Framework;
using System.Windows;

namespace Fly
{
    /// <summary>
    /// Interaction logic for ProductRecipe.xaml
    /// </summary>
    public partial class ProductRecipe : IdeaWindow
    {
        IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// Must be set by the opener before Add is clicked, since AddButton_Click reads the
        /// parent's grid and fields through it.
        /// </summary>
        internal ProductDataControl ParentRef { private get; set; }
        public ProductRecipe()
        {
            InitializeComponent();
        }

        private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ItemName.Focus();
        }
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            if (Engines.IsVaildated(ItemName, controlsValidationEnum.sString, ItemName))
            {
                // With both counts zero, nothing is added and no message is shown; focus just
                // returns to Packs.
                if (Packs._Text.ToInt() == 0 && Units._Text.ToInt() == 0)
                {
                    Packs.Focus();
                    return;
                }
                if (!ItemsLoader.TryGetItem(ItemName._ID.ToString(), false, out ItemClass selectedItem))
                {
                    msg.MessageBox(TranslateExtension.Translate("itemNotFound"), (int)MessageTypes.ErrorOK);
                    return;
                }

                double currentIngratinsAmount = ParentRef.RecipeGrid._DataSource.Compute("Sum(Total)", "").ToDouble(); // DBNull (0) while the recipe is empty
                // Units are converted to packs through Parts before costing: Packs 2, Units 3,
                // Parts 6, AverageCost 10 adds (2 + 0.5) × 10 = 25.
                currentIngratinsAmount += (Packs._Text.ToDouble() + (Units._Text.ToDouble() / selectedItem.Parts)) * selectedItem.AverageCost;
                // A rejected line leaves the grid and the parent's totals untouched.
                if (currentIngratinsAmount > ParentRef.SalesPricetxt._Text.ToDouble())
                {
                    msg.MessageBox(TranslateExtension.Translate("recipeCostExceededParentSalesprice"), (int)MessageTypes.ErrorOK);
                    return;
                }
                ParentRef.RecipeTotalCost._Text = currentIngratinsAmount.ToString("0.00");
                ParentRef.SalesTypeTab.SelectedIndex = 1;
                ParentRef.LastCostPricetext._Text = currentIngratinsAmount.ToString("0.00");

                // The current row count is the zero-based index of the row appended next.
                int newRowIndex = ParentRef.RecipeGrid._Rows;
                ParentRef.RecipeGrid._Rows = ParentRef.RecipeGrid._Rows + 1;
                ParentRef.RecipeGrid._SetCellValue(newRowIndex, "IngredientName", ItemName._Text);
                ParentRef.RecipeGrid._SetCellValue(newRowIndex, "IngredientID", ItemName._ID.ToString());
                ParentRef.RecipeGrid._SetCellValue(newRowIndex, "Parts", selectedItem.Parts.ToString());
                ParentRef.RecipeGrid._SetCellValue(newRowIndex, "CostPrice", selectedItem.AverageCost.ToString());
                ParentRef.RecipeGrid._SetCellValue(newRowIndex, "Packs", Packs._Text);
                ParentRef.RecipeGrid._SetCellValue(newRowIndex, "Units", Units._Text);

                // The dialog stays open after a line is added, so several ingredients can be
                // entered in a row.
                ItemName._Clear();
                Packs._Text = Units._Text = "0";
                ItemName.Focus();
            }
        }
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ItemName__OnAfterSelect(int SelectedID)
        {
            if (ItemsLoader.TryGetItem(ItemName._ID.ToString(), false, out ItemClass selectedItem))
            {
                // With one part per pack, a unit is a whole pack in the cost formula, so Units
                // input is locked.
                if (selectedItem.Parts == 1)
                {
                    Units._IsReadOnly = true;
                }
                else
                {
                    Units._IsReadOnly = false;
                }
            }
        }
    }
}
