/*
 * Lets the user find a cash customer by typing part of a telephone number, or by picking from a
 * name list, and passes the chosen customer's ID to the object held in _ref when the window
 * closes. Keystrokes are filtered and appended to the phone text, and each change reruns the
 * telephone search. Once enough characters are typed, the search fills a two-column grid. Both
 * selection paths only set selectedID and close the window; OnClosed does the activation, so _ref
 * must be assigned before the window closes with a selection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Privemex.Framework;

namespace Fly
{
    /// <summary>
    /// Interaction logic for CustomerFindByTel.xaml
    /// </summary>
    public partial class CustomerFindByTel : IdeaWindow
    {
        /// <summary>
        /// Receiver of the chosen customer; it is read only in OnClosed and ExitButton_Click.
        /// </summary>
        internal iAcceptCustomer _ref { get; set; }
        /// <summary>
        /// -1 means no customer was chosen, and OnClosed then skips activation, so closing without
        /// a choice activates nothing.
        /// </summary>
        private int selectedID = -1;

        /// <summary>
        /// Filled by Customers.TryGetCustomer on each successful telephone search; each entry
        /// becomes one grid row.
        /// </summary>
        List<Customers.CustomerClass> foundCustomers;

        public CustomerFindByTel()
        {
            InitializeComponent();
            // Typed characters are appended to TelphonePart's text and the search is rerun after
            // each one; an asterisk is ignored, and a backspace character is left to the Back key
            // handler below.
            PreviewTextInput += (s1, e1) =>
            {
                if ("*".Contains(e1.Text)) return;
                if (e1.Text != "\b")
                {
                    TelphonePart._Text += e1.Text;
                    poppulateGrid();
                }
            };
            PreviewKeyDown += (s1, e) =>
              {
                  // Any key other than digits, Back, Delete, Enter, arrows, paging, Home, End and
                  // Escape is marked handled here, so such keys are ignored by the window.
                  if (!((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Enter || e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.PageUp || e.Key == Key.PageDown || e.Key == Key.Escape || e.Key == Key.Home || e.Key == Key.End))
                  {
                      e.Handled = true;
                      return;
                  }
                  switch (e.Key)
                  {
                      // Back trims one character (nothing when already empty) and Delete clears
                      // the whole number; both rerun the search so the grid matches the new text.
                      case Key.Back:
                          if (TelphonePart._Text.Length > 0)
                          {
                              TelphonePart._Text = TelphonePart._Text.Substring(0, TelphonePart._Text.Length - 1);
                          }
                          poppulateGrid();
                          break;
                      case Key.Delete:
                          TelphonePart._Text = "";
                          poppulateGrid();
                          break;
                  }

              };

        }

        /// <summary>
        /// Reruns the telephone search for the current text; up to
        /// Settings.CustomersSearchCharacters characters the grid is emptied, e.g. with a setting
        /// of 3, '555' clears the grid and '5551' searches.
        /// </summary>
        private void poppulateGrid()
        {
            if (TelphonePart._Text.Length <= Settings.CustomersSearchCharacters)
            {
                CustomersGrid._Rows = 0;
                return;
            }
            else if (!Customers.TryGetCustomer(Customers.SearchType.ByTelephone, this.TelphonePart._Text, out foundCustomers))
            {
                if (TelphonePart._Text.Length > 0)
                    TelphonePart._Text = TelphonePart._Text.Substring(0, TelphonePart._Text.Length - 1);
                return;
            }
            this.CustomersGrid._Rows = foundCustomers.Count;
            int i = 0;
            foreach (var customer in foundCustomers)
            {
                this.CustomersGrid._SetCellValue(i, "CustomerName", customer.Name);
                this.CustomersGrid._SetCellValue(i, "Id", customer.Id.ToString());
                i++;
            }

            // The first row is preselected so the select button works without touching the grid.
            this.CustomersGrid._SelectedRow = 0;
        }

        private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.CustomersGrid._AddColumn("customerName", "CustomerName", 370, ColumnDataTypesEnum.String, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);
            // A zero-width column keeps each customer's ID in its row, out of sight, for
            // SelectButton_Click to read.
            this.CustomersGrid._AddColumn("id", "Id", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            this.TelphonePart.Focus();
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty grid has nothing to choose, so the window stays open.
            if (this.CustomersGrid._Rows == 0)
                return;
            selectedID = this.CustomersGrid._GetCellValue(this.CustomersGrid._SelectedRow, "Id").ToInt();
            this.Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Activation runs after the window has closed, for both the grid path and the
            // name-list path, always with the cash customer type.
            if (selectedID != -1)
            {
                _ref._ActivateCustomer(selectedID, CustomerType.Cash);
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {

            // When the owner is the POS window, leaving this dialog closes the POS as well.
            if (_ref is CafeFlyPOS) ((CafeFlyPOS)_ref).Close();
            this.Close();
        }

        private void FindCustomerByName_Click(object sender, RoutedEventArgs e)
        {
            IdeaMessage dlg = new IdeaMessage();
            // Only customers not marked as credit customers are offered, matching the cash type
            // passed on close.
            var customers = Customers.AllCustomers.Values.Where(c => c.IsCreditCustomer == false).ToList(); 
           if (customers.Count() == 0)
           {
              dlg.MessageBox("noRecords".Translate(), IdeaMessage.DialogIcons.error);
              return;
           }
           DataTable dt = new DataTable();
           dt.Columns.Add("Name", typeof(string));
           dt.Columns.Add("ID", typeof(int));
           dt.Columns.Add("Street", typeof(string));
           dt.Columns.Add("District", typeof(string));

           foreach (var customer in customers)
           {
               DataRow newRow = dt.NewRow();

               newRow["Name"] = customer.Name;
               newRow["ID"] = customer.Id;
               // Street and District come from the first address only and stay empty for customers
               // without addresses.
               if (customer.Addresses.Count() > 0) { newRow["Street"] = customer.Addresses[0].Street; newRow["District"] = customer.Addresses[0].District;}

               dt.Rows.Add(newRow);
           }
           int chosenId; string chosenName;
           dlg.Selector(dt, "customers", new List<string>() { "name", "id", "street", "district" }, new List<TextAlignment>() { TextAlignment.Left, TextAlignment.Center, TextAlignment.Left, TextAlignment.Left }, 1, 0, out chosenId, out chosenName, "name", true, 0, null);
           // A chosen ID of 0 is taken as no choice, so the window stays open.
           if (chosenId== 0)
                    return;

            selectedID = chosenId;
            this.Close();                                                          
        }

        private void IdeaWindow_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // F2 opens the name search by raising the button's Click event, so the same handler
            // runs as for a mouse click.
            if (e.Key == Key.F2)
            {
                e.Handled = true;
                FindCustomerByName.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }
    }
}
