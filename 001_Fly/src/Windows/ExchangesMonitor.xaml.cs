/*
 * Shows the exchange tickets with CustomerType 6 for one exchange, plus the items of whichever
 * ticket is selected. The caller sets _ExchangeID before the window loads. Loading defines the
 * grid columns and runs one chained query batch. That batch first collects the newest 1000
 * matching ticket IDs into a comma list. The list then feeds both a ticket-summary query and an
 * items query. Tickets fill the upper grid at once, while all items stay cached in exchangeItems
 * and are filtered per ticket on each selection change.
 */
using Privemex.Framework;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Fly
{
    public partial class ExchangesMonitor : IdeaWindow
    {
        public ExchangesMonitor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Formatted straight into the first query, so it must be set before Loaded fires.
        /// </summary>
        public int _ExchangeID { get; set; }

        /// <summary>
        /// Items of every loaded ticket, cached so selection changes can filter locally without
        /// another query.
        /// </summary>
        private DataTable exchangeItems;

        private void ExchangesMonitor_Loaded(object sender, RoutedEventArgs e)
        {
            Tickets._AddColumn("id", "ID", 50, ColumnDataTypesEnum.longInt, TextAlignment.Center);
            Tickets._AddColumn("date", "Date", 80, ColumnDataTypesEnum.simpleDate, TextAlignment.Center);
            Tickets._AddColumn("time", "Time", 60, ColumnDataTypesEnum.String, TextAlignment.Center);
            Tickets._AddColumn("type", "Type", 120, ColumnDataTypesEnum.String, TextAlignment.Center);
            Tickets._AddColumn("total", "Total", 80, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);

            Items._AddColumn("name", "Name", 200, ColumnDataTypesEnum.String, TextAlignment.Left);
            Items._AddColumn("salesPrice", "SalesPrice", 60, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            Items._AddColumn("packs", "Packs", 50, ColumnDataTypesEnum.intNumber, TextAlignment.Center);
            Items._AddColumn("units", "Units", 40, ColumnDataTypesEnum.intNumber, TextAlignment.Center);
            Items._AddColumn("parts", "Parts", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center);
            Items._AddColumn("discount", "Discount", 50, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            Items._AddColumn("total", "Total", 70, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            LoadExchanges();
        }

        private void LoadExchanges()
        {
            IdeaBulkSql bulk = new IdeaBulkSql(false, hidePb: true, false);
            if (!bulk.OpenConnection(false)) return;

            // STUFF over FOR XML PATH joins the IDs as ',12,11' and drops the first character,
            // giving '12,11' for the IN lists below.
            bulk.Get(string.Format("SELECT STUFF((SELECT Top 1000 ',' + CAST(Id AS VARCHAR) FROM posTicketsX Where CustomerType=6 And ExchangeId={0} Order By ID DESC FOR XML PATH('')),1,1,'')", _ExchangeID));

            // A SalesReturn of 1 is labelled as an exchange out; every other value is labelled as
            // in, with the translated text placed directly into the SQL.
            bulk.Then("Select Id, " + IdeaAdo.FormatSelectDateTime("ztime", DateTimeFormatEnum.yyyy_mm_dd) + " date, " + IdeaAdo.FormatSelectDateTime("ztime", DateTimeFormatEnum.HH_MM) + " time, Case When SalesReturn=1 Then '" + "exchangeOut".Translate() + "' Else '" + "exchangeIn".Translate() + "' End Type, Total From PosTicketsX Where Id In (<LastGet>[0]) Order By Id DESC");

            // Both Then queries follow the same Get, so each receives the ID list through
            // <LastGet>[0]. Rows are grouped per ticket, item, price, parts and discount so that
            // repeated lines sum their packs and units. Rows with IsContent other than 0 are left
            // out.
            bulk.Then("Select ItemID, Name, Sum(Packs) Packs, Sum(Units) Units, PositemsX.SalesPrice, Isnull(PosItemsX.parts, Items.Parts) Parts, TicketID, PositemsX.Discount From PositemsX Inner Join Items on positemsX.itemID=Items.ID Where ticketID IN (<LastGet>[0]) and IsContent=0 Group by ItemID, Name, PositemsX.SalesPrice, PosItemsX.Parts, Items.Parts, TicketID, positemsX.Discount");

            bulk.Results += (s1, e1) => Dispatcher.InvokeIfRequired(() =>
                {
                    if (!e1.Result.IsSuccessful)
                    {
                        new IdeaMessage().MessageBox("errorLoading".Translate(), 10);
                        return;
                    }

                    // Gets[0].Then.Gets holds the chained results in order: index 0 is tickets and
                    // index 1 is items.
                    exchangeItems = e1.Result.Gets[0].Then.Gets[1];

                    Tickets._DataSource = e1.Result.Gets[0].Then.Gets[0];

                    Tickets.Focus();
                });

            bulk.Execute();
        }

        private void Tickets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Matches cached items on the selected ticket's ID; when nothing matches, the Items
            // grid keeps its previous rows.
            DataRow[] rows = exchangeItems.Select("TicketId=" + Tickets._GetCellValue(Tickets._SelectedRow, "ID"));
            if (rows.Length != 0)
                Items._DataSource = rows.CopyToDataTable();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
