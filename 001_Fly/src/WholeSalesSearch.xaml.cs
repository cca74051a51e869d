/*
 * Searches wholesale tickets. The Search button builds a query from whichever filter fields are
 * filled, runs it under a please-wait message, and shows the rows in a selector. The chosen ticket
 * id goes into the public SelectedID, and then the window closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Threading;
using Privemex.Framework;

namespace Fly
{
	//	Whole Sales Search
	public partial class WholeSalesSearch : IdeaWindow
    {
        //	Public
		public int SelectedID;

		//	Constructor
		public WholeSalesSearch ()
		{
			// Init
			InitializeComponent();

			// Look
			Owner = Application.Current.MainWindow;

			// table to use on the fly
            Client._DataTableToUseOnTheFly = ItemsLoader.customersWholeSales;
		}

		//	LOAD -> Set FocusOnNextControl
		private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
		{
            // Deferred to Loaded priority so the invoice code box can take focus once the window
            // is ready.
            Dispatcher.BeginInvoke(new Action(() =>
            {
				InvoCode.Focus();
            }), DispatcherPriority.Loaded);
		}


		//	Search Button
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			//	Query
			string InvoQuery = "SELECT Name CustomerName, posTickets.id, Total, InvoiceCode, "
				+ "" + IdeaAdo.FormatSelectDateTime("InvoiceDate", DateTimeFormatEnum.yyyy_mm_dd, DatabaseTypesEnum.SqlServer) + " InvoiceDate, "
				+ "" + IdeaAdo.FormatSelectDateTime("zTime", DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS) + " dateCreated FROM posTickets INNER JOIN Cards ON Cards.Id = posTickets.CustomerID where WholeSales = 1 ";

			// Each filter also ends with " and", and the trailing three characters are cut
			// afterwards. With only ID 7: "...WholeSales = 1 and posTickets.ID =7 and" becomes
			// "...=7 "; with no filters, just the first "and" is removed.
			InvoQuery += "and";

			//	Build WHERE
			if (ID._Text.Length>0) 
            {
                long searchId;
                // Text that fails to parse leaves searchId at 0.
                long.TryParse(ID._Text, out searchId);
                InvoQuery += " posTickets.ID =" + searchId + " and";
            }
			if (InvoCode._Text.Length>0) 
            {
                // Single quotes are doubled so the text stays inside the SQL string literal.
                InvoQuery += " InvoiceCode ='" + InvoCode._Text.Replace("'", "''") + "' and";
            }
			if (Date._Text.Length>0) 
            {
                InvoQuery += " InvoiceDate ='" + Date._Text.Replace("'", "''") + "' and";
            }
            if (Client._Text != "")
            {
                // Filters by the id of the customer picked in the Client box, not by its text.
                InvoQuery += " CustomerID =" + Client._ID + " and";
            }

			//	Delete Last Strings
			InvoQuery = InvoQuery.Substring(0, InvoQuery.Length-3);
            // Filled by the Results handler and read by the selector below; it stays null if the
            // connection does not open.
            DataTable foundTable = null;

            var msg = new IdeaMessage();
            msg.PleasewaitShow(
             (a) => {
                 var Sql = new IdeaBulkSql(true);
                 if (Sql.OpenConnection())
                 {
                     // Open query
                     Sql.Get(InvoQuery + " Order By PosTickets.ID Desc");

                     Sql.Results += (s2, e2) => {
                         foundTable = e2.Result.Gets[0].Table;

                     };
                 }	//Execute
                 Sql.Execute();

             },
             (a) => { });


			//	Ask For Selection
			string Desc;
			// The selector writes the picked ticket id into SelectedID through the out parameter.
			new IdeaMessage().Selector(foundTable, "نتيجه البحث عن مستند ", new List<string> {"ID", "InvoiceCode", "invoiceDate", "dateCreated", "customerName", "Total" }, new List<TextAlignment> {
				TextAlignment.Center,
				TextAlignment.Center,
				TextAlignment.Center,  
				TextAlignment.Center, 
				TextAlignment.Center, 
				TextAlignment.Center 
			}, 0, 1, out SelectedID, out Desc, "customerName");

			//	Finish
			Close();
		}

		//	Exit
		private void ExitButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
