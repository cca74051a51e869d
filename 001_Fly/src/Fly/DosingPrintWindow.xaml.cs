/*
 * Code-behind for a window that prints dosage labels for the POSItems in Items. On load it finds
 * the id of the dosage label design by its fixed GUID, creating that design and its items if none
 * is stored, then binds Items to the grid. Each row's Dosing text is edited through a combo box
 * backed by the shared ItemsLoader.DosingNames list. Insert adds a dosing phrase and Delete
 * removes one, in both that list and the Dosing table. Printing checks its inputs, loads the
 * design and adds one set of label fields per item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.ObjectModel;

using System.Runtime.Serialization.Json;
using System.Windows.Threading;
using Privemex.Framework;
using static Fly.SalesMonitor;

namespace Fly
{
    /// <summary>
    /// Interaction logic for DosingPrintWindow.xaml
    /// </summary>
    public partial class DosingPrintWindow : IdeaWindow
    {
        /// <summary>
        /// Bound to the grid once the window has loaded, and walked in order when printing; the
        /// combo handlers write to the entry at the grid's selected index.
        /// </summary>
        public ObservableCollection<POSItems> Items = new ObservableCollection<POSItems>();
        public DosingPrintWindow()
        {
            InitializeComponent();
            this.Loaded += DosingPrintWindow_Loaded;
            this.KeyUp += DosingPrintWindow_KeyUp;
        }

        private void DosingPrintWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Insert)
            {
                // Pressing Insert prompts for a new dosing phrase; an empty or cancelled input
                // does nothing.
                var dosingText = new IdeaMessage().InputBox("قم بادخال الجرعه وطريقه الاستخدام", "");
                if(!string.IsNullOrEmpty(dosingText))
                {
                    // A phrase already in the shared list is skipped, so it is neither listed
                    // twice nor inserted into the table again.
                    if (!ItemsLoader.DosingNames.Contains(dosingText))
                    {
                        ItemsLoader.DosingNames.Add(dosingText);
                        var BSql = new IdeaBulkSql();
                        if (BSql.OpenConnection(true))
                        {
                            // Single quotes are doubled so that a phrase such as it's stays inside
                            // the SQL string literal.
                            BSql.Exec($@"insert into Dosing (Name) values ('{dosingText.Replace("'", "''")}')");
                            BSql.Execute();
                        }
                    }
                }
            }
        }

        private void DosingPrintWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var BSql = new IdeaBulkSql();
            if (BSql.OpenConnection())
            {
                // The design is found by its fixed GUID and not by name, and the same GUID is
                // written when the design is created below.
                BSql.Get(@"Select Id From Labels Where GUID='{A304D23F-D8DD-464A-94C6-B3651F3F101A}'");
                BSql.Results += (s1, e1) =>
                {
                    if (e1.Result.Gets[0].HasRecords)
                    {
                        Settings.DosingDesign = e1.Result.Gets[0].Table.Rows[0]["Id"].ToInt();
                    }
                };
                BSql.Execute();
            }

            // A DosingDesign of zero means no design id was found, so the label and its five items
            // are inserted.
            if (Settings.DosingDesign == 0)
            {
                var insertBulk = new IdeaBulkSql(true, false, true);
                if (insertBulk.OpenConnection())
                {
                    insertBulk.Exec($@"INSERT INTO Labels (Height, HGap, HorizontalCount, LabelType, LeftMargin, Name, PgHeight, PgWidth, TopMargin, VerticalCount, VGap, Width, GUID) VALUES (2.4, 0, 1, 1, 0.2, 'DosageLabels', 2.785, 4.15, 0.3, 1, 0, 3.7, '{{A304D23F-D8DD-464A-94C6-B3651F3F101A}}')");
                    // Each item row is chained after the label insert, with the <LastInsertedID>
                    // token in the LabelID position.
                    insertBulk.Then($"INSERT INTO dbo.LabelItems(Alignment, Angle, ExampleData, FontBold, FontName, FontSize, ItemType, LabelID, X, Y) VALUES(1, 0, 'PIASCLEDINE 300MG 14CAPS', 0, 'AdvertisingMedium', 10, 0, <LastInsertedID>, 0, 0.25)");
                    insertBulk.Then($"INSERT INTO dbo.LabelItems(Alignment, Angle, ExampleData, FontBold, FontName, FontSize, ItemType, LabelID, X, Y) VALUES(1, 0, 'الصرف: 25/02/2022', 0, 'AdvertisingMedium', 8, 15, <LastInsertedID>, 0, 2.1)");
                    insertBulk.Then($"INSERT INTO dbo.LabelItems(Alignment, Angle, ExampleData, FontBold, FontName, FontSize, ItemType, LabelID, X, Y) VALUES(0, 90, 'المريض: سامي يوسف', 0, 'AdvertisingMedium', 7, 12, <LastInsertedID>, 0.2, 2.2)");
                    insertBulk.Then($"INSERT INTO dbo.LabelItems(Alignment, Angle, ExampleData, FontBold, FontName, FontSize, ItemType, LabelID, X, Y) VALUES(0, 90, 'الصيدلي: د. خالد منير', 1, 'AdvertisingMedium', 7, 4, <LastInsertedID>, 3.3, 2.2)");
                    insertBulk.Then($"INSERT INTO dbo.LabelItems(Alignment, Angle, ExampleData, FontBold, FontName, FontSize, ItemType, LabelID, X, Y) VALUES(1, 0, 'قرص 3 مرات بعد الاكل', 1, 'AdvertisingMedium', 10, 14, <LastInsertedID>, 0, 0.6)");
                    insertBulk.Results += (s2, e2) =>
                    {
                        if (e2.Result.IsSuccessful)
                        {
                            // Execs[0] is the Labels insert, so its LastInsertedID is the new
                            // design's id.
                            Settings.DosingDesign = e2.Result.Execs[0].LastInsertedID.ToInt();
                        }
                    };
                    insertBulk.Execute();
                }
            }
            // The grid is bound at Loaded priority through the dispatcher, after the lookup and
            // the optional insert have been started.
            Dispatcher.Invoke(() => { itemsDatagrid.ItemsSource = Items; }, System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The shared DosingNames list is reassigned on every focus, so phrases added or removed
        /// elsewhere in the window show up here.
        /// </summary>
        private void ComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as ComboBox).ItemsSource = ItemsLoader.DosingNames;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both a selected row and a selected value are required, so clearing the selection or
            // having no row writes nothing.
            if (itemsDatagrid.SelectedIndex > -1 && (sender as ComboBox).SelectedValue != null)
            {
                Items[itemsDatagrid.SelectedIndex].Dosing = (sender as ComboBox).SelectedValue.ToString();
            }
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in this order and stop at the first failure: patient name, pharmacist
            // name, design id, then printer.
            if (string.IsNullOrEmpty(name.Text))
            {
                name.Focus();
                new IdeaMessage().MessageBox("من فضلك قم بأدخال اسم المريض");
                return;
            }
            if (string.IsNullOrEmpty(Drname.Text))
            {
                Drname.Focus();
                new IdeaMessage().MessageBox("من فضلك قم بأدخال اسم الصيدلى");
                return;
            }
            string printer = Settings.LabelsPrinter;
            if (Settings.DosingDesign == 0)
            {
                new IdeaMessage().MessageBox("error in TempleteID");
                return;
            }
            if (printer == "")
            {
                new IdeaMessage().MessageBox("error can't found printer : " + printer);
                return;
            }
            windows.IdeaTemplatePrintingLabel tlabel = new windows.IdeaTemplatePrintingLabel(printer, Settings.IsLabelPrinter);
            // If the design fails to load, nothing is printed.
            if(!tlabel.LoadLabel(Settings.DosingDesign))
            {
                return;
            }

            foreach (var sitem in Items)
            {
                // Each item gets six fields in the order below, with the dispensing date taken
                // from the current date at print time.
                List<labelItems> its = new List<labelItems>();
                its.Add(new labelItems() { Type = LabelItemType.ItemName, data = sitem.Name });
                its.Add(new labelItems() { Type = LabelItemType.Expiry_Date, data = $"الصلاحيه :{sitem.ExpiryDate}" });
                its.Add(new labelItems() { Type = LabelItemType.Text, data = $"الصرف :{DateTime.Now.ToShortDateString()}" });
                its.Add(new labelItems() { Type = LabelItemType.Customer_Name, data = $"المريض : {name.Text}" });
                // The pharmacist line is sent under the Bar_Code item type and the dosing under
                // Price_After_Discount, and these types decide where each line lands on the
                // design.
                its.Add(new labelItems() { Type = LabelItemType.Bar_Code, data = $"الصيدلى : {Drname.Text}" });
                its.Add(new labelItems() { Type = LabelItemType.Price_After_Discount, data = sitem.Dosing });
                // Packs is cast to int before it is passed, so any fraction is dropped.
                tlabel.AddLabelData(its, (int)sitem.Packs);
            }
            tlabel.Print();
        }

        private void ComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Typed text is stored only when the row has no dosing yet, so a value already chosen
            // from the list is not overwritten when focus leaves.
            if (itemsDatagrid.SelectedIndex > -1 && string.IsNullOrEmpty(Items[itemsDatagrid.SelectedIndex].Dosing))
            {
                Items[itemsDatagrid.SelectedIndex].Dosing = (sender as ComboBox).Text;
            }
        }

        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete on a selected phrase asks for confirmation and then clears the current row's
            // dosing.
            if (e.Key == Key.Delete && (sender as ComboBox).SelectedValue != null)
            {
                var res = new IdeaMessage().Confirm("هل انت متاكد من حذف :" + (sender as ComboBox).SelectedValue.ToString());
                if (res)
                {
                    if (itemsDatagrid.SelectedIndex > -1) Items[itemsDatagrid.SelectedIndex].Dosing = "";
                    string dosingName = (sender as ComboBox).SelectedValue.ToString();

                    // The phrase is removed from the shared list and from the Dosing table, so
                    // other rows can no longer choose it.
                    ItemsLoader.DosingNames.Remove(dosingName);

                    var BSql = new IdeaBulkSql();
                    if (BSql.OpenConnection(true))
                    {
                        BSql.Exec($"delete from Dosing where name = '{dosingName.Replace("'", "''")}'");
                        BSql.Execute();
                    }
                }
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Exit closes the window directly and prints nothing.
            base.Close();
        }
    }
}
