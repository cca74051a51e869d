/*
 * Lists a supplier's purchase claim records in a grid and opens the chosen one in a settlement
 * window. Load runs the query behind a please-wait dialog, fills the grid on the UI thread, and
 * only then adds this window to the main canvas. Editing opens a local or a branch settlement
 * window depending on the row's BranchID, and this window closes once the new one is added. F3 and
 * F4 raise the add and edit buttons' click events, and Enter in the grid raises edit.
 */
using Privemex.Framework;
using System;
using System.Media;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace Fly
{
    /// <summary>
    /// Interaction logic for MotalabatBrowser.xaml
    /// </summary>
    public partial class MotalabatBrowser : IdeaMdiChild
    {
        /// <summary>
        /// Shared message helper; Load uses it to show the please-wait dialog while the query runs.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();
        public MotalabatBrowser()
        {
            InitializeComponent();
            Title = TranslateExtension.Translate("supplierClaims"); // the window shows itself only when no window of this title is open
    
            // Each column's second argument matches an alias in Load's query, and cell reads by
            // index (0 is ID, 1 is Name) depend on this column order.
            ItemsGrid._AddColumn("ID", "ID", 80, ColumnDataTypesEnum.intNumber, TextAlignment.Center); 
            ItemsGrid._AddColumn("name", "Name", 300, ColumnDataTypesEnum.String);
            ItemsGrid._AddColumn("date", "ztime", 100, ColumnDataTypesEnum.String, TextAlignment.Center);
            ItemsGrid._AddColumn("type", "Type", 100, ColumnDataTypesEnum.String);
            // A zero-width column keeps BranchID in each row, so the edit handler can read it by
            // name without showing it.
            ItemsGrid._AddColumn("", "BranchID",0, ColumnDataTypesEnum.String);
        }

        private void Products_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is attached to the whole window, so the shortcuts reach it before
            // whichever child control has focus.
            this.PreviewKeyDown += Products_PreviewKeyDown;

        }
        void Products_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F3:
                    AddButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    // Marking the key handled stops it from also reaching the focused control.
                    e.Handled = true;
                    break;
                case Key.F4:
                    EditButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    e.Handled = true;
                    break;
            }
        }

        public void Load(int SupplierID)
        {
            IdeaBulkSql bulk = new IdeaBulkSql(true);
            // If the connection cannot be opened, nothing is queried and the window is never
            // shown.
            if (bulk.OpenConnection(false))
            {
                // isComleted 0 shows as 'Draft' and any other value as 'Completed'; newest IDs
                // come first.
                bulk.Get(String.Format("Select ID, Name, {0} ztime, (case when isComleted=0 then 'Draft' else 'Completed' end) Type, BranchID From PurchaseMotalabt Where VendorID={1} Order By ID DESC",
                                       IdeaAdo.FormatSelectDateTime("zTime"), SupplierID));
                msg.PleasewaitShow(q =>
                {
                    // The handler is attached before Execute runs, and BeginInvoke moves all grid
                    // and window updates onto this window's dispatcher thread.
                    bulk.Results += (s, e) =>
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (!e.Result.IsSuccessful)
                                {
                                    new IdeaMessage().MessageBox(TranslateExtension.Translate("errorLoading"), IdeaMessage.DialogIcons.info);
                                    return;
                                }
                                // With no rows, the window closes without ever having been added
                                // to the canvas.
                                if (e.Result.Gets[0].Table.Rows.Count == 0)
                                {
                                    new IdeaMessage().MessageBox(TranslateExtension.Translate("noRecords"), IdeaMessage.DialogIcons.info);
                                    Close();
                                    return;
                                }

                                ItemsGrid._DataSource = e.Result.Gets[0].Table;
                                // Row 0 is the highest ID because of the descending order.
                                ItemsGrid._SelectedRow = 0;
                                if (!(System.Windows.Application.Current.MainWindow as IdeaMdiParent).IsLoadedAlready(Title))
                                {
                                    (System.Windows.Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(this);
                                }
                            }));
                    };

                    bulk.Execute();

                }, q => { return; });
            }

        }
        private void NewButton_CLick(object sender, RoutedEventArgs e)
        {
            PurchaseSettlement s = new PurchaseSettlement();
            // The list closes only when the new settlement window was actually added.
            if(!(System.Windows.Application.Current.MainWindow as IdeaMdiParent).IsLoadedAlready(s.Title))
            {
                (System.Windows.Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(s);
                Close();
            }
        }
        private void EditButton_CLick(object sender, RoutedEventArgs e)
        {
            if (ItemsGrid._Rows == 0)
            {
                return;
            }
            // An empty BranchID or one equal to the current branch opens the local editor; for
            // example BranchID 3 while the current branch is 1 opens the branch editor instead.
            if(ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, "BranchID").Length==0
                ||ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, "BranchID").ToInt()==Settings.BranchCurrent.ID)
            {
                PurchaseSettlement s = new PurchaseSettlement();

                // The title carries the record's Name, so each record gets its own window and an
                // already open one is not opened again.
                if (!(System.Windows.Application.Current.MainWindow as IdeaMdiParent).IsLoadedAlready(s.Title + " " + ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, 1)))
                {
                    s.Title = s.Title + " " + ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, 1);

                    // The record ID from column 0 is read and loaded when the settlement window
                    // raises Loaded, after it joins the canvas.
                    s.Loaded += (ss, e1) =>
                    {
                        s.Load(ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, 0).ToInt());
                    };
                    (System.Windows.Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(s);
                    Close();
                }
            }
            else
            {
                PurchasesSettlementBranch s = new PurchasesSettlementBranch();
                if (!(System.Windows.Application.Current.MainWindow as IdeaMdiParent).IsLoadedAlready(s.Title + " " + ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, 1)))
                {
                    s.Title = s.Title + " " + ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, 1);

                    // The branch window is loaded before it is added, with both the record ID and
                    // its branch ID.
                    s.Load(ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, "ID").ToInt(),ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, "BranchID").ToInt());
                    (System.Windows.Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(s);
                    Close();
                }
            }

        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ItemsGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter opens the selected record the same way F4 does.
            if (e.Key == Key.Return)
            {
                EditButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                e.Handled = true;
            }
        }

        private void Supplier__OnAfterSelect(int SelectedID)
        {
            // Reloads the list using the picker's current ID.
            Load(Supplier._ID);
        }
        
    }
}
