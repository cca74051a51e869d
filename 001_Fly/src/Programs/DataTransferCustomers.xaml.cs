/*
 * Turns the retail customers of a legacy SQL Server database into a compressed file of SQL
 * statements for upload. StartButton_Click takes the connection details from the ini file the user
 * picks and reads the customer and telephone tables on a background task. It then passes the rows
 * to LegacyCustomers.Write, which emits TRUNCATE statements, ID-keeping INSERT statements and
 * batch separators. The plain text file is written first and then compressed, and the buttons stay
 * disabled for the whole run.
 */
using Privemex.Framework;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace Fly
{
    /// <summary>
    /// Interaction logic for DataTransferCustomers.xaml: the customers part of DataTransfer ("Customers Import").
    /// The legacy PharmaFly database (found through its ini, as DataTransfer does) keeps the retail customers in Cards
    /// and their telephones in Telephones; they go to Customers, CustomersAddresses and CustomersTelephones, which the
    /// main transfer empties. The statements are written in DataTransfer's file format and compressed to
    /// CustomersFile.dat, which DataTransfer's Upload sends to the server.
    /// </summary>
    public partial class DataTransferCustomers : IdeaWindow
    {
        public DataTransferCustomers()
        {
            InitializeComponent();
        }

        private async void StartButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".ini";
            dlg.Filter = "ini Files (*.ini)|*.ini";
            // The x86 Program Files folder is tried first; if neither folder exists, the dialog
            // keeps its default folder.
            if (Directory.Exists(@"C:\Program Files (x86)\PharmaFly Pharmacy\Ini\"))
            {
                dlg.InitialDirectory = @"C:\Program Files (x86)\PharmaFly Pharmacy\Ini\";
            }
            else if (Directory.Exists(@"C:\Program Files\PharmaFly Pharmacy\Ini\"))
            {
                dlg.InitialDirectory = @"C:\Program Files\PharmaFly Pharmacy\Ini\";
            }
            // Cancelling the dialog returns before anything is read or written.
            if (dlg.ShowDialog() != true)
                return;

            var ini = new IdeaIni(dlg.FileName);
            var source = new IdeaDataSourceClass
            {
                DatabaseType = DatabaseTypesEnum.SqlServer,
                UserName = ini.ReadSetting("DataBase", "SqlUserID"),
                DatabaseName = ini.ReadSetting("DataBase", "DataBaseName"),
                ServerName = ini.ReadSetting("DataBase", "ServerName"),
                Password = ini.ReadSetting("DataBase", "UserPassword")
            };

            // Disabling the buttons keeps a second run from writing the same files while this one
            // works; they are enabled again after the await resumes on the UI thread.
            ButtonsStack.IsEnabled = false;
            Log.Text += "Preparing customers\n";
            // The database work runs off the UI thread and returns one message string, either the
            // connection error or the summary, which is then appended to the log.
            string done = await Task.Run(() =>
            {
                using (var myAdo = new IdeaAdo(source, out bool success, false, false, 180))
                {
                    // A failed connection ends the task with its error text and writes no file.
                    if (!success)
                        return "Falid to Connecto To Local Server";

                    DataTable customers = myAdo.FindDataTable(LegacyCustomers.CustomersSelect);
                    DataTable telephones = myAdo.FindDataTable(LegacyCustomers.TelephonesSelect);
                    int count;
                    // The relative path resolves against the current directory, and an existing
                    // file is overwritten; the writer is closed before compression so all text is
                    // flushed.
                    using (StreamWriter outfile = new StreamWriter("FlatCustomers.dat"))
                    {
                        count = LegacyCustomers.Write(outfile, customers, telephones, "\n");
                    }
                    // The flat file is deleted only when compression reports success; otherwise it
                    // stays in place.
                    if (Engines.CompressFile("FlatCustomers.dat", "CustomersFile.dat"))
                    {
                        File.Delete("FlatCustomers.dat");
                    }
                    return string.Format("Customers: {0}\nCustomersFile.dat is ready, send it with Upload\n", count);
                }
            });
            Log.Text += done + "\n";
            Log.ScrollToEnd();
            ButtonsStack.IsEnabled = true;
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

    /// <summary>
    /// The legacy customers as statements for the server, in DataTransfer's file format: one statement per line
    /// ending in ";", a "--[]--" line after every 3000 rows of a table.
    /// </summary>
    internal static class LegacyCustomers
    {
        /// <summary>Retail customers of the legacy Cards (wholesale customers have IsCustomer=1, suppliers and staff none of the flags).</summary>
        internal const string CustomersSelect = "Select ID, Name, Title, Email, Extra_Discount, IsHDCustomer, IsCreditCustomer, Credit, CreditLimit" +
            ", CreditAddOnFees, CreditConditions, CreditMaximumTicketVolume, CreditPercentToPayBeforeDiscount, CreditPercentToPayAfterDiscount" +
            ", MayHaveSub, IsActive, TaxRegistrationNumber, BuildingNum, StreetName, District, Floor, Appartment, AddressDetails, City" +
            " From Cards Where IsCustomer Is Null And (IsHDCustomer=1 Or IsCreditCustomer=1 Or IsCashCustomer=1) Order By ID ASC";

        internal const string TelephonesSelect = "Select Tel, CustomerID From Telephones";

        /// <summary>Writes the statements that fill Customers, CustomersAddresses and CustomersTelephones; returns the number of customers.</summary>
        internal static int Write(TextWriter outfile, DataTable customers, DataTable telephones, string lineEnd)
        {
            // ids holds each customer ID written, so duplicate rows are skipped, the returned
            // count is exact, and telephones of customers not written are dropped.
            HashSet<int> ids = new HashSet<int>();
            // Truncating first makes the file replace the server's customer data instead of adding
            // to it.
            outfile.Write("TRUNCATE TABLE Customers;" + lineEnd);
            outfile.Write("TRUNCATE TABLE CustomersAddresses;" + lineEnd);
            outfile.Write("TRUNCATE TABLE CustomersTelephones;" + lineEnd);

            // Identity insert keeps the legacy IDs, which the address and telephone rows refer to;
            // it is turned off again before those tables are filled.
            outfile.Write("SET IDENTITY_INSERT Customers ON;" + lineEnd);
            int i = 0;
            foreach (DataRow row in customers.Rows)
            {
                int id = row["ID"].ToInt();
                if (!ids.Add(id)) continue;
                // Invariant culture keeps numbers in the statements with a dot decimal, e.g. 12.5,
                // whatever the machine's locale.
                outfile.Write(string.Format(CultureInfo.InvariantCulture,
                    "insert into Customers (ID, Name, Title, Email, Discount, IsDeliveryCustomer, IsCreditCustomer, Credit, CreditLimit, CreditAddOnFees" +
                    ", CreditConditions, CreditMaximumTicketVolume, CreditPercentToPayBeforeDiscount, CreditPercentToPayAfterDiscount, MayHaveSub, IsActive" +
                    ", TaxRegistrationNumber) Values ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13}, {14}, {15}, {16});",
                    id, Text(row["Name"]), Text(row["Title"]), Text(row["Email"]), Number(row["Extra_Discount"]), Bit(row["IsHDCustomer"], 0),
                    Bit(row["IsCreditCustomer"], 0), Number(row["Credit"]), Number(row["CreditLimit"]), Number(row["CreditAddOnFees"]),
                    Text(row["CreditConditions"]), Number(row["CreditMaximumTicketVolume"]), Number(row["CreditPercentToPayBeforeDiscount"]),
                    Number(row["CreditPercentToPayAfterDiscount"]), Bit(row["MayHaveSub"], 0), Bit(row["IsActive"], 1), Text(row["TaxRegistrationNumber"])) + lineEnd);
                // i counts the rows written for one table and is reset before each loop, so 7000
                // customers get separators after rows 3000 and 6000 only.
                if (++i % 3000 == 0) outfile.Write("--[]--" + lineEnd);
            }
            outfile.Write("SET IDENTITY_INSERT Customers OFF;" + lineEnd);

            i = 0;
            foreach (DataRow row in customers.Rows)
            {
                // Every customer row is visited here, and only rows with some address text produce
                // an address statement.
                if (HasNoAddress(row)) continue;
                outfile.Write(string.Format(CultureInfo.InvariantCulture,
                    "insert into CustomersAddresses (CustomerID, Building, Street, District, Floor, Appartment, ExtraAddressInformation, City) Values ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7});",
                    row["ID"].ToInt(), Text(row["BuildingNum"]), Text(row["StreetName"]), Text(row["District"]), Text(row["Floor"]),
                    Text(row["Appartment"]), Text(row["AddressDetails"]), Text(row["City"])) + lineEnd);
                if (++i % 3000 == 0) outfile.Write("--[]--" + lineEnd);
            }

            i = 0;
            foreach (DataRow row in telephones.Rows)
            {
                int customerId = row["CustomerID"].ToInt();
                string tel = row["Tel"].ToString().Trim();
                // Blank numbers, and numbers whose CustomerID is not in ids, are skipped.
                if (tel.Length == 0 || !ids.Contains(customerId)) continue;
                outfile.Write(string.Format(CultureInfo.InvariantCulture, "insert into CustomersTelephones (Tel, CustomerID) Values ({0}, {1});", Text(tel), customerId) + lineEnd);
                if (++i % 3000 == 0) outfile.Write("--[]--" + lineEnd);
            }
            return ids.Count;
        }

        static bool HasNoAddress(DataRow row)
        {
            // DBNull becomes an empty string through ToString, so null and blank columns both
            // count as no address.
            foreach (string column in new[] { "BuildingNum", "StreetName", "District", "Floor", "Appartment", "AddressDetails", "City" })
            {
                if (row[column].ToString().Trim().Length > 0) return false;
            }
            return true;
        }

        /// <summary>
        /// Single quotes are doubled inside SQL text, e.g. it's becomes 'it''s', and null becomes
        /// an unquoted NULL.
        /// </summary>
        static string Text(object value) => value == null || value == DBNull.Value ? "NULL" : "'" + value.ToString().Replace("'", "''") + "'";

        static string Number(object value) => value == null || value == DBNull.Value ? "0" : value.ToDouble().ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// whenNull gives the value used for a null flag: IsActive uses 1, and the other flags use
        /// 0.
        /// </summary>
        static string Bit(object value, int whenNull) => value == null || value == DBNull.Value ? whenNull.ToString() : (value.ToBool() ? "1" : "0");
    }
}
