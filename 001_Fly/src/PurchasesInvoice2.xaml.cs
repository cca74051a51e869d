/*
 * Drives a purchase-invoice entry window through a small state machine held in InvoiceState, whose
 * setter both records the state and reconfigures the toolbar, header and items grid. The New and
 * Find buttons move it out of Zero. Entering New first asks the user to choose an invoice type,
 * which decides how InitGrid2 builds the grid's price and cost columns. Grid and supplier events
 * then push the state forward, and the Exit button decides from the current state whether to back
 * out, close the window or report a save.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Privemex.Framework;

using System.Windows.Xps.Serialization;
using System.Windows.Xps;
using System.Printing;




namespace Fly
{
    /// <summary>
    /// Interaction logic for PurchasesInvoice2.xaml
    /// </summary>
    public partial class PurchasesInvoice2 : IdeaMdiChild
    {
        /// <summary>
        /// Chosen in SelectType and read by the grid builders: Discounts derives cost from sales
        /// price and discounts, while Values has the user type cost directly.
        /// </summary>
        private enum InvoiceTypeEnum { Discounts, Values };
        private InvoiceTypeEnum InvoiceType { get; set; }

        /// <summary>
        /// Each value is a screen mode. ExitButton_Click branches on all of them, and the setter
        /// below applies UI changes only for Zero, New and Find.
        /// </summary>
        private enum InvoiceStateEnum { Zero, New, NewSerious, Find, FoundInvoiceLoaded, Edit, EditHeader, EditItems }
        private InvoiceStateEnum _invoiceState;
        /// <summary>
        /// Assigning this property has side effects, so even setting the same value again reruns
        /// the reset or the type prompt.
        /// </summary>
        private InvoiceStateEnum InvoiceState
        {

            get
            {
                return _invoiceState;
            }
            set
            {
                // The field is stored before the switch so a nested assignment, like the fallback
                // to Zero in the New case, overwrites it and leaves the later value in effect.
                _invoiceState = value;
                switch (value)
                {
                    case (InvoiceStateEnum.Zero):
                        {
                            // Clears the header and tears down the grid columns, so a later New
                            // starts from an empty layout and can build columns for a different
                            // invoice type.
                            InvoiceReset();
                            FindButton.Visibility = Visibility.Visible;
                            NewButton.Visibility = Visibility.Visible;
                            NewButton.Focus();
                            break;
                        }
                    case (InvoiceStateEnum.New):
                        {
                            FindButton.Visibility = Visibility.Collapsed;
                            NewButton.Visibility = Visibility.Collapsed;
                            // Opens a modal type prompt. The grid is built only after InvoiceType
                            // is set, because InitGrid2 reads it to pick its column set.
                            if (SelectType())
                            {
                                InitGrid2();
                                Header.IsEnabled = true;
                                // In this format string "/" is the culture's date separator, so
                                // the separator shown follows the current culture.
                                InvoiceDate._Text = System.DateTime.Now.ToString("dd/MM/yyyy");
                                InvoiceNumber.Focus();
                            }
                            else
                            {
                                // Cancelling the prompt re-enters this setter, which resets the
                                // form and shows the New and Find buttons again.
                                InvoiceState = InvoiceStateEnum.Zero;
                            }
                            break;
                        }
                    case (InvoiceStateEnum.Find):
                        {
                            FindButton.Visibility = Visibility.Collapsed;
                            NewButton.Visibility = Visibility.Collapsed;

                            break;
                        }
                    // No UI change here: the header and grid stay as they were under New. The
                    // state only changes how Exit behaves.
                    case (InvoiceStateEnum.NewSerious):
                        {
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Raised by the grid when a row is created. A positive ID marks the invoice as having real
        /// content, so New becomes NewSerious and Edit becomes EditItems. Any other state, or an ID
        /// of zero or below, leaves the state unchanged.
        /// </summary>
        private void ItemsGrid_OnNewRowAdded(int newRowID)
        {
            //row added
            if (newRowID > 0) // no need to check ==0
            {
                if (InvoiceState == InvoiceStateEnum.New)
                {
                    InvoiceState = InvoiceStateEnum.NewSerious;
                }
                if (InvoiceState == InvoiceStateEnum.Edit)
                {
                    InvoiceState = InvoiceStateEnum.EditItems;
                }
            }
        }
        /// <summary>
        /// Once a supplier is picked, prepares the items grid for editing and puts the cursor on
        /// its first cell. The grid is made writable before moving the text box into cell (0, 0),
        /// so the first keystroke edits the Code column.
        /// </summary>
        private void Supplier__OnAfterSelect(int SelectedID)
        {
            ItemsGrid._InitializeEdit(null);
            this.ItemsGrid.IsReadOnly = false;
            this.ItemsGrid._MoveTextBox(0, 0);
            this.ItemsGrid.Focus();
        }
        /// <summary>
        /// Shared message helper used by ExitButton_Click. SelectType creates its own instance
        /// instead.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();
        public PurchasesInvoice2()
        {
            InitializeComponent();
            // The first state assignment waits for Loaded, so the reset in the Zero case runs
            // against controls that already exist.
            this.Loaded += new RoutedEventHandler(PurchasesInvoice2_Loaded);
            Supplier._OnAfterSelect += new IdeaSelectorControl.AfterSelect(Supplier__OnAfterSelect);
            ItemsGrid.OnNewRowAdded += new IdeaGridEditable.NewRowAdded(ItemsGrid_OnNewRowAdded);
        }
        void PurchasesInvoice2_Loaded(object sender, RoutedEventArgs e)
        {
            InvoiceState = InvoiceStateEnum.Zero;
        }
        /// <summary>
        /// Returns the header and grid to a blank state. Supplier ID 0 together with empty text
        /// means no supplier is selected. Data-source columns and view columns are both cleared
        /// before _Reset so no old column survives a switch between invoice types.
        /// </summary>
        private void InvoiceReset()
        {
            InvoiceNumber._Text = "";
            InvoiceDate._Text = "";
            Supplier._ID = 0;
            Supplier._Text = "";
            Header.IsEnabled = false;
            this.ItemsGrid._dataSource.Columns.Clear();
            this.ItemsGrid.Columns.Clear();
            ItemsGrid._Reset();
        }
        /// <summary>
        /// Builds the editable item columns for a new invoice. The common columns come first, then
        /// a type-specific block, then Bonus last. Calculated columns refer to other columns by
        /// their second argument (ItemID, packs, Units, Parts, SalesPrice and so on), so those
        /// names must match exactly.
        /// </summary>
        private void InitGrid2()
        {
            ItemsGrid._AddColumn(
                "Code", "ItemID", 100, ColumnDataTypesEnum.String, ColumnType.typeIDSelector, TextAlignment.Center, null, null, true, true);
            ItemsGrid._AddColumn(
                "Name", "Name", 240, ColumnDataTypesEnum.String, ColumnType.typeString, TextAlignment.Left, null, null, false, true);
            ItemsGrid._AddColumn(
                "Packs", "packs", 60, ColumnDataTypesEnum.doubleNumber, ColumnType.typeIDSelectoPack, TextAlignment.Center, null, null, true, true, false, false, 0);
            ItemsGrid._AddColumn(
                "Units", "Units", 40, ColumnDataTypesEnum.doubleNumber, ColumnType.typeDecimal, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn(
                "Sales Price", "SalesPrice", 60, ColumnDataTypesEnum.doubleNumber, ColumnType.typeDouble, TextAlignment.Center, null, null, false, false, false, false, 0);
            ItemsGrid._AddColumn(
                "Parts", "Parts", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.typeString, TextAlignment.Center, null, null, true);
            ItemsGrid._AddColumn(
                "Expirable", "Expirable", 0, ColumnDataTypesEnum.String, ColumnType.typeCheckBox, TextAlignment.Center, null, null, true);
            ItemsGrid._AddColumn(
                "Expiry Date", "ExpiryDate", 70, ColumnDataTypesEnum.simpleDate, ColumnType.typeDate, TextAlignment.Center, null, null, true, true);
            ItemsGrid._AddColumn(
                "PatchNumber", "PatchNumber", 0, ColumnDataTypesEnum.String, ColumnType.typeString, TextAlignment.Center, null, null, true, false, false, false, 0);
            // Discounts layout. For example, SalesPrice 100, trade_discount 10 and ExtraDiscount 5
            // give CostPrice 100*90/100*95/100 = 85.5. With packs 2, Units 3 and Parts 6,
            // TotalCost is (2+3/6)*85.5 = 213.75.
            if (InvoiceType == InvoiceTypeEnum.Discounts)
            {
                ItemsGrid._AddColumn(
                    "Discount", "trade_discount", 65, ColumnDataTypesEnum.doubleNumber, ColumnType.typeString, TextAlignment.Center, null, null, true, false, false, false, 0);
                ItemsGrid._AddColumn(
                    "Extra %", "ExtraDiscount", 50, ColumnDataTypesEnum.doubleNumber, ColumnType.typeString, TextAlignment.Center, null, null, true, false, false, false, 0);
                ItemsGrid._AddCalculatedColumn(
                    "Cost price", "CostPrice", "SalesPrice*(100-trade_discount)/100*(100-ExtraDiscount)/100", 60, ColumnDataTypesEnum.doubleNumber, ColumnType.typeString, TextAlignment.Center, null, null, true, false);
                ItemsGrid._AddColumn(
                    "VatPercent", "Vat Percent", 50, ColumnDataTypesEnum.doubleNumber, ColumnType.typeString, TextAlignment.Center, null, null, true, false, false, false, 0);
                ItemsGrid._AddCalculatedColumn(
                    "Total Cost", "TotalCost", "(packs+Units/Parts)*CostPrice", 80, ColumnDataTypesEnum.doubleNumber, ColumnType.typeDecimal, TextAlignment.Center, null, null, true, false);
            }
            else
            {
                // Values layout. CostPrice is entered by the user rather than calculated.
                // profitPercent for SalesPrice 100 and CostPrice 80 is (100-80)/100*100 = 20.
                ItemsGrid._AddColumn(
                    "Cost price", "CostPrice", 60, ColumnDataTypesEnum.doubleNumber, ColumnType.typeString, TextAlignment.Center, null, null, true);
                ItemsGrid._AddCalculatedColumn(
                    TranslateExtension.Translate("profitPercent"), "profitPercent", "(SalesPrice-CostPrice)/SalesPrice*100", 40, ColumnDataTypesEnum.doubleNumber, ColumnType.typeString, TextAlignment.Center, null, null, false);
                ItemsGrid._AddColumn(
                    "VatPercent", "VatPercent",
                    50, ColumnDataTypesEnum.doubleNumber, ColumnType.typeString, TextAlignment.Center, null, null, true, false, false, false, 0);
                ItemsGrid._AddCalculatedColumn(
                    "Total Cost", "TotalCost", "((packs+Units/Parts)*CostPrice)", 80, ColumnDataTypesEnum.doubleNumber, ColumnType.typeDecimal, TextAlignment.Center, null, null, true, false);
            }
            // Added after either branch, so it always comes after TotalCost, and TotalCost here
            // does not include bonus.
            ItemsGrid._AddColumn(
                    "Bonus", "bonus", 50, ColumnDataTypesEnum.doubleNumber, ColumnType.typeString,
                    TextAlignment.Center, null, null, true, false, false, false, 0);
        }
        /// <summary>
        /// Builds a fuller column layout that starts by clearing the grid itself. buildcolumn is
        /// passed on to _Reset. Besides the pricing columns it adds the Loaded*, Work*, *Copy and
        /// return-related columns, which hold values next to what the user types.
        /// </summary>
        private void InitGrid(bool buildcolumn = false)
        {
            this.ItemsGrid._dataSource.Columns.Clear();
            this.ItemsGrid.Columns.Clear();
            ItemsGrid._Reset(buildcolumn);
            ItemsGrid._AddColumn(
                "Code", "ItemID", 100, ColumnDataTypesEnum.String, ColumnType.typeIDSelector, TextAlignment.Center, null, null, true, true);
            ItemsGrid._AddColumn(
                "Name", "Name", 240, ColumnDataTypesEnum.String, ColumnType.typeString, TextAlignment.Left, null, null, false, true);
            ItemsGrid._AddColumn(
                "packs", "packs", 60, ColumnDataTypesEnum.doubleNumber, ColumnType.typeIDSelectoPack, TextAlignment.Center, null, null, true, true, false, false, 0);
            ItemsGrid._AddColumn(
                "Units", "Units", 40, ColumnDataTypesEnum.doubleNumber, ColumnType.typeDecimal, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn(
                "Sales Price", "SalesPrice", 60, ColumnDataTypesEnum.doubleNumber, ColumnType.typeDouble, TextAlignment.Center, null, null, false, false, false, false, 0);
            // In the Values branch, tax, both discount columns and CostPrice are plain input
            // columns, and TotalCost is (packs+Units/Parts)*CostPrice, with no tax or bonus term.
            if (InvoiceType == InvoiceTypeEnum.Values)
            {
                ItemsGrid._AddColumn(
                    "tax", "tax", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.typeDecimal, TextAlignment.Center, null, null, true, false, false, false, 0);
                ItemsGrid._AddColumn(
                    "Discount", "trade_discount", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.typeDecimal, TextAlignment.Center, null, null, true, false, false, false, 0);
                ItemsGrid._AddColumn(
                    "Extra %", "ExtraDiscount", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.typeDecimal, TextAlignment.Center, null, null, true, false, false, false, 0);
                ItemsGrid._AddColumn(
                    "Cost price", "CostPrice", 60, ColumnDataTypesEnum.doubleNumber, ColumnType.typeString, TextAlignment.Center, null, null, true);
                ItemsGrid._AddCalculatedColumn(
                    TranslateExtension.Translate("profitPercent"), "profitPercent", "(SalesPrice-CostPrice)/SalesPrice*100", 40, ColumnDataTypesEnum.doubleNumber, ColumnType.typeString, TextAlignment.Center, null, null, false, false);
                ItemsGrid._AddColumn(
                    "Expiry Date", "ExpiryDate", 70, ColumnDataTypesEnum.simpleDate, ColumnType.typeDate, TextAlignment.Center, null, null, true, true);
                ItemsGrid._AddColumn(
                    "Bonus", "bonus", 50, ColumnDataTypesEnum.doubleNumber, ColumnType.typeDecimal, TextAlignment.Center, null, null, true, false, false, false, 0);
                ItemsGrid._AddColumn(
                    "Expirable", "Expirable", 0, ColumnDataTypesEnum.String, ColumnType.typeDecimal, TextAlignment.Center, null, null, true);
                ItemsGrid._AddColumn(
                    "Parts", "Parts", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.typeDecimal, TextAlignment.Center, null, null, true);
                ItemsGrid._AddCalculatedColumn(
                    "Total Cost", "TotalCost", "((packs+Units/Parts)*CostPrice)", 80, ColumnDataTypesEnum.doubleNumber, ColumnType.typeDecimal, TextAlignment.Center, null, null, true, false);
            }
            else
            {

                // In the other branch, cost is reduced by tax per pack, and bonus packs add back
                // their tax. For example, SalesPrice 100, discounts 10 and 5 and tax 2 give
                // CostPrice 85.5-2 = 83.5. With packs 2, Units 3, Parts 6 and bonus 1, TotalCost =
                // 2.5*83.5 + 1*2 = 210.75.
                ItemsGrid._AddColumn(
                    "tax", "tax", 50, ColumnDataTypesEnum.doubleNumber, ColumnType.typeDecimal, TextAlignment.Center, null, null, true, false, false, false, 0);
                ItemsGrid._AddColumn(
                    "Discount", "trade_discount", 65, ColumnDataTypesEnum.doubleNumber, ColumnType.typeDecimal, TextAlignment.Center, null, null, true, false, false, false, 0);
                ItemsGrid._AddColumn(
                    "Extra %", "ExtraDiscount", 50, ColumnDataTypesEnum.doubleNumber, ColumnType.typeDecimal, TextAlignment.Center, null, null, true, false, false, false, 0);
                ItemsGrid._AddCalculatedColumn(
                    "Cost price", "CostPrice", "SalesPrice*(100-trade_discount)/100*(100-ExtraDiscount)/100-tax", 60, ColumnDataTypesEnum.doubleNumber, ColumnType.typeString, TextAlignment.Center, null, null, true, false);
                ItemsGrid._AddColumn(
                    "Expiry Date", "ExpiryDate", 70, ColumnDataTypesEnum.simpleDate, ColumnType.typeDate, TextAlignment.Center, null, null, true, true);
                ItemsGrid._AddColumn(
                    "Bonus", "bonus", 50, ColumnDataTypesEnum.doubleNumber, ColumnType.typeDecimal, TextAlignment.Center, null, null, true, false, false, false, 0);
                ItemsGrid._AddColumn(
                    "Expirable", "Expirable", 0, ColumnDataTypesEnum.String, ColumnType.typeDecimal, TextAlignment.Center, null, null, true);
                ItemsGrid._AddColumn(
                    "Parts", "Parts", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.typeDecimal, TextAlignment.Center, null, null, true);
                ItemsGrid._AddCalculatedColumn(
                    "TotalCost", "TotalCost", "(packs+Units/Parts)*CostPrice + (bonus*tax)", 80, ColumnDataTypesEnum.doubleNumber, ColumnType.typeDecimal, TextAlignment.Center, null, null, true, false);

                
            }
            // Counts bonus packs at sales price. With packs 2, bonus 1, Units 3, Parts 6 and
            // SalesPrice 100, GainValue = (2+1+0.5)*100 = 350.
            ItemsGrid._AddCalculatedColumn(
                 "GainValue", "GainValue", "((packs+bonus+Units/Parts)*SalesPrice)", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.typeDecimal, TextAlignment.Center, null, null, true, false);

            ItemsGrid._AddColumn(
                "WorkPacks", "WorkPacks", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.typeDecimal, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn(
                "Workunits", "Workunits", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.typeDecimal, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn(
                "LoadedItemID", "LoadedItemID", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.typeIDSelector, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn(
                "LoadedID", "LoadedID", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.typeIDSelector, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn(
                "LoadedPacks", "LoadedPacks", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.typeIDSelector, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn(
                "LoadedUnits", "LoadedUnits", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.typeIDSelector, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn(
                "SalesPriceCopy", "SalesPriceCopy", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.typeString, TextAlignment.Center, null, null, false, false, false, false, 0);
            ItemsGrid._AddColumn(
                "CostPriceCopy", "CostPriceCopy", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.typeString, TextAlignment.Center, null, null, true, false, false, false, null);

            ItemsGrid._AddColumn(
                "dt", "dt", 0, ColumnDataTypesEnum.String, ColumnType.typeString, TextAlignment.Center, null, null, true);
            ItemsGrid._AddColumn(
                "return", "return", 0, ColumnDataTypesEnum.String, ColumnType.typeString, TextAlignment.Center, null, null, true);
            ItemsGrid._AddColumn(
                "Loadedreturn", "Loadedreturn", 0, ColumnDataTypesEnum.String, ColumnType.typeString, TextAlignment.Center, null, null, true);
            ItemsGrid._AddColumn(
                "LoadedreturnID", "LoadedreturnID", 0, ColumnDataTypesEnum.String, ColumnType.typeString, TextAlignment.Center, null, null, true);
        }
        /// <summary>
        /// Asks the user for the invoice type through a two-row selector. Row ID 0 maps to
        /// Discounts and any other ID to Values. Returns false when the selector returns false, and
        /// the New state then falls back to Zero without touching InvoiceType.
        /// </summary>
        private bool SelectType()
        {
            DataTable t = new DataTable();
            t.Columns.Add("ID");
            t.Columns.Add("Type");
            DataRow row = t.NewRow();
            // The IDs are stored as column values, and the selector hands back the chosen one
            // through IDResult.
            row[0] = 0;
            row[1] = "بحساب نسبه الخصم للأصناف";
            DataRow row2 = t.NewRow();
            row2[0] = 1;
            row2[1] = "بحساب سعر التكلفه لكل صنف";
            t.Rows.Add(row);
            t.Rows.Add(row2);
            Int32 IDResult;
            string StringResult;
            // Columns "ID" and "Type" are shown centred and left-aligned. "Type" is also passed as
            // the final argument.
            if (new IdeaMessage().Selector(t, "اختيار نوع الفاتوره", new List<string>() { "ID", "Type" }, new List<TextAlignment>() { TextAlignment.Center, TextAlignment.Left }, 0, 1, out IDResult, out StringResult, "Type"))
            {
                if (IDResult == 0)
                    InvoiceType = InvoiceTypeEnum.Discounts;
                else
                    InvoiceType = InvoiceTypeEnum.Values;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Exit acts as a one-step back. From Zero it closes the window. From New or Find it
        /// returns to Zero. From states with entered or loaded data it shows a save message
        /// instead.
        /// </summary>
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            switch (InvoiceState)
            {
                case (InvoiceStateEnum.Zero):
                    {
                        this.Close();
                        break;
                    }
                case (InvoiceStateEnum.New):
                    {
                        // Setting Zero already restores both buttons and focus, so the three lines
                        // after it repeat what the setter has done.
                        InvoiceState = InvoiceStateEnum.Zero;
                        FindButton.Visibility = Visibility.Visible;
                        NewButton.Visibility = Visibility.Visible;
                        NewButton.Focus();
                        break;
                    }
                case (InvoiceStateEnum.NewSerious):
                    {
                        // The state is reset before the message, so the form is already cleared
                        // and back in Zero while the message is up.
                        InvoiceState = InvoiceStateEnum.Zero;
                        msg.MessageBox("Saving New Invoice", 10);
                        break;
                    }
                case (InvoiceStateEnum.Find):
                    {
                        InvoiceState = InvoiceStateEnum.Zero;
                        FindButton.Visibility = Visibility.Visible;
                        NewButton.Visibility = Visibility.Visible;
                        NewButton.Focus();
                        break;
                    }
                // These states share one branch, which shows the message but does not change
                // InvoiceState, so the form stays in its current state.
                case (InvoiceStateEnum.FoundInvoiceLoaded):
                case (InvoiceStateEnum.Edit):
                case (InvoiceStateEnum.EditHeader):
                case (InvoiceStateEnum.EditItems):
                    {
                        msg.MessageBox("Saving Old Edited Invoice", 10);
                        break;
                    }
            }


        }






        /// <summary>
        /// Starts a new invoice. All of the work, including the type prompt and grid build, happens
        /// in the InvoiceState setter.
        /// </summary>
        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            InvoiceState = InvoiceStateEnum.New;
        }

        /// <summary>
        /// Hides the New and Find buttons through the setter and leaves the header and grid
        /// untouched.
        /// </summary>
        private void FindButton_Click(object sender, RoutedEventArgs e)
        {
            InvoiceState = InvoiceStateEnum.Find;
        }
    }
}
