/*
 * Feeds DataTables shaped like the legacy customer queries into LegacyCustomers.Write and checks
 * the script it writes. The script truncates the tables, inserts customers with identity insert
 * on, then writes addresses and telephones, one statement per line. Cards and Telephones fix the
 * column order that the rows are added against. Write captures the output in a StringWriter and
 * splits it on the line ending it passes. The tests pin null handling, quoting, decimal formatting
 * under a comma culture, and the separators that break long tables into batches.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Fly.Tests
{
    /// <summary>DataTransfer's Customers Import: the legacy PharmaFly customers as statements in the transfer file.</summary>
    public class LegacyCustomersTests
    {
        /// <summary>Cards as LegacyCustomers.CustomersSelect reads it from the legacy SQL Server.</summary>
        static DataTable Cards()
        {
            // Rows are added by position, so these 24 columns must stay in this order.
            var t = new DataTable();
            t.Columns.Add("ID", typeof(int));
            foreach (string c in new[] { "Name", "Title", "Email" }) t.Columns.Add(c, typeof(string));
            t.Columns.Add("Extra_Discount", typeof(decimal));
            t.Columns.Add("IsHDCustomer", typeof(bool));
            t.Columns.Add("IsCreditCustomer", typeof(bool));
            foreach (string c in new[] { "Credit", "CreditLimit", "CreditAddOnFees" }) t.Columns.Add(c, typeof(decimal));
            t.Columns.Add("CreditConditions", typeof(string));
            foreach (string c in new[] { "CreditMaximumTicketVolume", "CreditPercentToPayBeforeDiscount", "CreditPercentToPayAfterDiscount" }) t.Columns.Add(c, typeof(decimal));
            t.Columns.Add("MayHaveSub", typeof(bool));
            t.Columns.Add("IsActive", typeof(bool));
            foreach (string c in new[] { "TaxRegistrationNumber", "BuildingNum", "StreetName", "District", "Floor", "Appartment", "AddressDetails", "City" }) t.Columns.Add(c, typeof(string));
            return t;
        }

        static DataTable Telephones()
        {
            var t = new DataTable();
            t.Columns.Add("Tel", typeof(string));
            t.Columns.Add("CustomerID", typeof(int));
            return t;
        }

        static string[] Write(DataTable customers, DataTable telephones, out int count)
        {
            var file = new StringWriter();
            // Write returns the number of customers written; splitting on the "\n" it was given
            // yields one entry per line plus a trailing empty one.
            count = LegacyCustomers.Write(file, customers, telephones, "\n");
            return file.ToString().Split('\n');
        }

        [Fact]
        public void CustomersTheirAddressesAndTelephonesBecomeOneStatementPerLine()
        {
            var cards = Cards();
            var n = DBNull.Value;
            // Customer 7 has an apostrophe in its name, null Email and IsActive, decimals that
            // de-DE would print with commas, and a full address.
            cards.Rows.Add(7, "O'Neil Pharmacy", "Dr", n, 2.5m, true, true, 150.75m, 1000m, 0m, "30 days", 500m, 10m, 0m, false, n, "123-456",
                           "12", "Tahrir St", "Dokki", "3", "5", "near the bank", "Giza");
            // Customer 9 has nulls almost everywhere, IsActive false, and an address made only of
            // null, empty and blank parts.
            cards.Rows.Add(9, "Sara", n, n, n, n, n, n, n, n, n, n, n, n, n, false, n, n, "", " ", n, n, n, n);
            var telephones = Telephones();
            // The trailing space is trimmed in the output; the inner spaces stay.
            telephones.Rows.Add("0100 123 4567 ", 7);
            // An empty number produces no statement.
            telephones.Rows.Add("", 9);
            telephones.Rows.Add("0222", 55);   // a supplier's: Cards 55 is not a retail customer

            var culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE, culture-aware formatting would write 2.5 as 2,5; the expected lines
            // need dots.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            string[] lines;
            int count;
            try { lines = Write(cards, telephones, out count); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }

            const string insert = "insert into Customers (ID, Name, Title, Email, Discount, IsDeliveryCustomer, IsCreditCustomer, Credit, CreditLimit, CreditAddOnFees" +
                ", CreditConditions, CreditMaximumTicketVolume, CreditPercentToPayBeforeDiscount, CreditPercentToPayAfterDiscount, MayHaveSub, IsActive, TaxRegistrationNumber) Values ";
            // The count is customer rows, two, not lines.
            Assert.Equal(2, count);
            // A null IsActive is written as 1 and false as 0. Other null flags and numbers become
            // 0, null texts become NULL, and quotes are doubled. Customer 9 gets no address row
            // and no telephone row, and the number for 55 is dropped because 55 has no card.
            Assert.Equal(new[]
            {
                "TRUNCATE TABLE Customers;", "TRUNCATE TABLE CustomersAddresses;", "TRUNCATE TABLE CustomersTelephones;",
                "SET IDENTITY_INSERT Customers ON;",
                insert + "(7, 'O''Neil Pharmacy', 'Dr', NULL, 2.5, 1, 1, 150.75, 1000, 0, '30 days', 500, 10, 0, 0, 1, '123-456');",
                insert + "(9, 'Sara', NULL, NULL, 0, 0, 0, 0, 0, 0, NULL, 0, 0, 0, 0, 0, NULL);",
                "SET IDENTITY_INSERT Customers OFF;",
                "insert into CustomersAddresses (CustomerID, Building, Street, District, Floor, Appartment, ExtraAddressInformation, City) Values (7, '12', 'Tahrir St', 'Dokki', '3', '5', 'near the bank', 'Giza');",
                "insert into CustomersTelephones (Tel, CustomerID) Values ('0100 123 4567', 7);",
                ""
            }, lines);
        }

        [Fact]
        public void EveryThreeThousandRowsOfATableEndABatch()
        {
            var cards = Cards();
            var telephones = Telephones();
            // There are 3001 customers but telephones for the first 3000 only, so the telephone
            // table has exactly 3000 rows.
            for (int id = 1; id <= 3001; id++)
            {
                // All address parts are null, so no address statements sit between the customer
                // block and the telephone block.
                cards.Rows.Add(id, "Customer " + id, null, null, 0m, false, false, 0m, 0m, 0m, null, 0m, 0m, 0m, false, true, null, null, null, null, null, null, null, null);
                if (id <= 3000) telephones.Rows.Add("01" + id.ToString("D9"), id);
            }

            string[] lines = Write(cards, telephones, out int count);

            Assert.Equal(3001, count);
            // Only a table's 3000th row is followed by --[]--. Customer 3001 ends its table
            // without one, and the telephones end on their 3000th row, so the last line before the
            // trailing empty one is a separator.
            Assert.Equal(2, lines.Count(l => l == "--[]--"));
            // Indexes 0-3 hold the three truncates and SET IDENTITY_INSERT ON, so customer n sits
            // at index 3+n and customer 3000 at index 3003.
            Assert.StartsWith("insert into Customers (ID", lines[4 + 2999]);
            Assert.Equal("--[]--", lines[4 + 3000]);
            Assert.StartsWith("insert into Customers (ID", lines[4 + 3001]);
            Assert.Equal("--[]--", lines[lines.Length - 2]);
        }
    }
}
