using Privemex.Framework;
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;

namespace Fly
{
    public class SalesPaymentClass
    {
        /// <summary>
        /// monetary amount
        /// </summary>
        public double Amount;
        /// <summary>
        /// Payment Method Type
        /// </summary>
        public int Type;
        /// <summary>
        /// Reference Number of Credit Card or Cheque
        /// </summary>
        public string TypeData;
        /// <summary>
        /// Account for Debit Card
        /// </summary>
        public int AccountID;
        /// <summary>
        /// Virtual field equals the name of the account
        /// </summary>
        public string Account;
    }

    /// <summary>
    /// System will retrieve the Item cost automatically
    /// </summary>
    public class SalesItemsClass
    {
        /// <summary>
        /// Item ID
        /// </summary>
        public int ItemID;
        /// <summary>
        /// Virtual field equals the name of the item
        /// </summary>
        public string ItemName;
        /// <summary>
        /// Number of Packs
        /// Packing is an optional selection in the Items form
        /// </summary>
        public int Packs;
        /// <summary>
        /// Number of Units
        /// Units are An Integral number of Kilogram Sugar. Kilogram is also a Measurement Unit that can be used in the Items form.
        /// </summary>
        public int Units;
        /// <summary>
        /// quantity of free items.
        /// </summary>
        public int Bonus;
        /// <summary>
        /// The number of parts the item can be devided into, like 1 Kilogram = 4 Quarters so parts can be 4
        /// With the same example you can enter 3 Quarters, so only parts should be filled while both Packs and Units=0
        /// </summary>
        public int Parts;
        /// <summary>
        /// Item expiry date can be filled too, but is does not relate to Expiry Date in the Items form. This is different.
        /// </summary>
        public DateTime ExpiryDate;
        /// <summary>
        /// The item sale price
        /// </summary>
        public double SalesPrice;
        /// <summary>
        /// System will retrieve the Item cost automatically
        /// </summary>
        public double CostPrice;
        /// <summary>
        /// Item discount if any, in percentage
        /// </summary>
        public double LineDiscount;
        /// <summary>
        /// extra discount if any, in percentage
        /// </summary>
        public double LineExtraDiscount;
        /// <summary>
        /// Item VAT
        /// </summary>
        public double VatPercent;
        /// <summary>
        /// Serial number of the Item if any
        /// </summary>
        public string SerialNumber;
        /// <summary>
        /// Guarantee Information attached to the item if any
        /// </summary>
        public string GuaranteeInfo;
        /// <summary>
        /// notes or comment attached to the item if any
        /// </summary>
        public string LineMemo;
    }

    public class SalesTicketClass
    {
        /// <summary>
        /// ID will not be used upon adding an invoice, it is used later for fetching or deleting or updating.
        /// </summary>
        public int Id;
        /// <summary>
        /// Guid is used to uniquely indentify a Sales Invoice even if adding through API
        /// </summary>
        public string Guid;
        /// <summary>
        /// Invoice code is auto created when adding and counts are auto incremented
        /// </summary>
        public string InvoiceCode;
        /// <summary>
        /// The invoice date which is matching the start time and endtime
        /// </summary>
        public DateTime InvoiceDate;
        /// <summary>
        /// Invoice Type
        /// </summary>
        public int SalesType;
        /// <summary>
        /// The start time of the invoice
        /// </summary>
        public DateTime StartTime;
        /// <summary>
        /// The end time of the invoice
        /// </summary>
        public DateTime EndTime;
        /// <summary>
        /// It is a credit or debit note
        /// </summary>
        public bool IsReturn;
        /// <summary>
        /// Customer ID
        /// </summary>
        public int CustomerID;
        /// <summary>
        /// Virtual field equals the name of the customer(Retail Customer if empty)
        /// </summary>
        public string Customer;
        /// <summary>
        /// Total Discount Value on all Items of the Invoice if any
        /// </summary>
        public double DiscountOnItems;
        /// <summary>
        /// Invoice sub-total
        /// </summary>
        public double SubTotal;
        /// <summary>
        /// Invoice charge percent
        /// </summary>
        public double ChargePercent;
        /// <summary>
        /// Invoice charge value
        /// </summary>
        public double ChargeValue;
        /// <summary>
        /// Invoice discount percent
        /// </summary>
        public double DiscountPercent;
        /// <summary>
        /// Invoice discount value
        /// </summary>
        public double DiscountValue;
        /// <summary>
        /// Invoice delivery charge value
        /// </summary>
        public double DeliveryChargeValue;
        /// <summary>
        /// Invoice Vat Value
        /// </summary>
        public double VatValue;
        /// <summary>
        /// Invoice Total after adding vat, charges and delivery, then substracting: all discounts
        /// </summary>
        public double Total;
        /// <summary>
        /// The amount paid by the customer
        /// </summary>
        public double PaidByCustomer;
        /// <summary>
        /// The difference between total and paid by customer
        /// </summary>
        public double xPaid;
        /// <summary>
        /// Invoice notes or comments
        /// </summary>
        public string Memo;
        /// <summary>
        /// User ID
        /// </summary>
        public int UserID;
        /// <summary>
        /// Virtual field equals the name of the user
        /// </summary>
        public string User;
        /// <summary>
        /// Employee ID
        /// </summary>
        public int EmployeeID;
        /// <summary>
        /// Virtual field equals the name of the employee in charge. (Empty if user is a mini bill system)
        /// </summary>
        public string Employee;
        /// <summary>
        /// Employee ID of Sales Representative
        /// </summary>
        public int SalesRepID;
        /// <summary>
        /// Virtual field equals the name of the sales representative. 
        /// </summary>
        public string SalesRep;
        /// <summary>
        /// Employee ID of Delivery Boy
        /// </summary>
        public int DeliveryBoyID;
        /// <summary>
        /// Virtual field equals the name of the delivery boy. 
        /// </summary>
        public string DeliveryBoy;
        /// <summary>
        /// Store ID of the Store used in the invoice
        /// </summary>
        public int StoreID;
        /// <summary>
        /// Virtual field equals the name of the store. (Empty if user is a mini bill system)
        /// </summary>
        public string Store;
        /// <summary>
        /// Branch ID of the Branch in which the user is logged in
        /// </summary>
        public int BranchID;
        /// <summary>
        /// Virtual field equals the name of the branch. (Empty if user is a mini bill system)
        /// </summary>
        public string Branch;
        /// <summary>
        /// Sales invoice has been collected in cash and consequently stored in Safe
        /// </summary>
        public bool Collected;
        /// <summary>
        /// Machine name of the device
        /// </summary>
        public string MachineName;
        /// <summary>
        /// Method of Payment ID
        /// </summary>
        public int MethodOfPaymentID;
        public string MethodOfPayment;
        /// <summary>
        /// Price listID
        /// </summary>
        public int PricingType;
        /// <summary>
        /// Shift ID of the user while the ticket was saved
        /// </summary>
        public int ShiftID;
        public int TableID;
        public string Table;
        public int WaiterID;
        public string Waiter;
        /// <summary>
        /// To fill in when invoice is a dine-in serice
        /// </summary>
        public int NumberOfPersons;
        /// <summary>
        /// To fill in when invoice is a dine-in serice
        /// </summary>
        public bool ApplyMinimumCharge;
        /// <summary>
        /// To fill in when invoice is a dine-in serice
        /// </summary>
        public double DineInServiceChargePercent;
        public SalesItemsClass[] Items;
        public SalesPaymentClass[] Payments;
    }
}
