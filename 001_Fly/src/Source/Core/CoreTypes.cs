using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Fly
{

    public interface ICanAcceptCardPayments
    {

        int _paymentAccountID { get; set; }

        int _paymentCardID { get; set; }

        double _paymentInCashAmount { get; set; }

        double _paymentByCardAmount { get; set; }

        int _collectionEmployeeID { get; set; }

        void FinalizeTicket();

    }

    public interface IAcceptPayments
    {

        void AddPayment(double Amount, DateTime TransactionDate, string AccountID, string AccountName, string PaymentType = "1", string CheckNumber = "");

        void CalculatePayments();

    }

    internal interface IPosWindow
    {

        CustomerType _CustomerType { get; set; }

        bool? _CustomerCollectFromBranch { get; set; }

        double _DeliveryCharge { get; set; }

        SalesTypeEnum _Type { get; set; }

        Customers.CustomerClass _Customer { get; set; }

        double _TotalNoDiscount { get; set; }

        double _DiscountOnItems { get; set; }

        double _OfferTotal { get; set; }

        double _OfferDiscount { get; set; }

        double _CustomerDiscount { get; set; }

        double _MaximumAllowedDiscount { get; set; }

        double _paymentInCashAmount { get; set; }

        double _Tendered { get; set; }

        double _DiscountOnTotal { get; set; }

        double _Total { get; set; }

        int _PaymentAccountID { get; set; }

        double _PaidByCustomer { get; set; }

        int _DeliveryBoyID { get; set; }

        int _paymentCardID { get; set; }

        double _paymentByCardAmount { get; set; }

        void Calculate(bool RecalculateDiscountOnTotal = true);

        bool SaveTicket();

    }

    public interface IResourcePolicy
    {

        string Version { get; set; }

    }

    public enum BusinessTypes
    {

        Pharmafly = 0,

        StoreFly = 1,

        CafeFly = 2,
        _none = -1
    }

    public enum CashOperations
    {

        CashSalesPayment = 1,

        CreditSalesPayment = 2,

        DeliverySalesPayment = 3,

        CreditCustomerPayment = 4,

        SavedSalesPayment = 7,

        DeliverySalesEnd = 11,

        SeparateCashierCollectionForCash = 12,

        SeparateCashierCollectionForCredit = 13,

        wholesaleCustomerPayment = 18,

        wholesaleCustomerPaymentUsingClearingAccount = 19,

        PurchaseSettlement = 21,

        PurchaseSettlementForOtherBranch = 22,

        OwnerTookMoney = 41,

        OwnerPutMoney = 42,

        Exchange = 61,

        CashierCloseWithdraw = 71,

        CashierCloseDeposit = 72,

        ShiftModification = 73,

        CashierShiftDifference = 74,

        CashTransferOut = 81,

        CashTransferIn = 82,

        CashTransferBranchesOut = 83,

        CashTransferBranchesIn = 84,

        ShiftsCashTransferToHeadQuarter = 85,

        ShiftsCashReceiveByHeadQuarter = 86,

        GoodsTransferToBranchUsingClearingAccount = 101,

        GoodsReceiveFromBranchUsingClearingAccount = 102,

        CreditCardsTransactionCost = 201,

        SalesDiscount = 202

    }

    public enum CustomerType
    {

        Cash = 1,

        Credit = 2,

        HomeDelivery = 3,

        CallcenterDelivery = 4,

        UncollectedSales = 5,

        SavedSales = 7,

        CallcenterBranchCollect = 8,

        CreditInsurance = 9,

        DineIn = 11
    }

    public enum ItemOperations
    {

        sales = 1,

        salesReturn = 2,

        salesOfIngredients = 3,

        salesReturnOfIngredients = 13,

        wholeSales = 4,

        wholeSalesRemoveItem = 5,

        wholeSalesRemoveOldItem = 6,

        WholeSalesBranchReturn = 7,

        wholeSalesReserved1 = 8,

        wholeSalesReserved2 = 9,

        wholeSalesReserved3 = 10,

        wholeSalesReserved4 = 11,

        wholeSalesReserved5 = 12,

        wholeSalesReserved7 = 14,

        purchases = 31,

        purchaseReturns = 32,

        purchaseReturnsRemoveOld = 33,

        purchaseReturnsCaseA = 34,

        purchaseReturnsCaseB = 35,

        purchaseEditRemoveItem = 36,

        purchaseEditAddItem = 37,

        purchaseEditCaseA = 38,

        purchaseReturnItem = 39,

        purchaseEditAddItemAndReturn = 40,

        purchaseEditCancelItemReturn = 41,

        purchaseEditReturnItem = 42,

        stockAdjustMinus = 61,

        stockAdjustAdd = 62,

        stockAdjustResetQuantity = 63,

        stockAdjustMinusLost = 64,

        stockResetFromCloudOptions = 65,

        countInventory = 81,

        exchangeOut = 91,

        exchangeIn = 92,

        itemAddQntAfterChangeToNonExpirable = 111,

        itemChangeSalesPrice = 112,

        itemChangeAverageCost = 113,

        itemChangeSalesPriceByChain = 114,

        itemNameModified = 115,

        itemPartsModified = 116,

        itemEANModified = 117,

        itemChangeCostprice = 118,

        itemMaximumAllowedDiscountChanged = 119,

        itemCreated = 150,

        storeTransferOut = 151,

        storeTransferIn = 152,

        branchTransferIn = 171,

        branchTransferOut = 172,

        negativeItemAdjustment31 = 201,

        negativeItemAdjustment32 = 202,

        negativeItemAdjustmentMergeDuplicateExpiry = 203,

        transferFromLegacyFly = 250,

        productsResetQuantity = 251

    }

    public enum Operations
    {

        مبيعات_أو_مرتجعات_نقدية = 1,

        مبيعات_أو_مرتجعات_آجلة = 2,

        مبيعات_توصيل_طلبات = 3,

        قبض_تسوية_مبيعات_آجلة = 4,

        استلام_نقدية_تسوية_مبيعات_توصيل_طلبات = 11,

        أضافه_لتحويل_بين_الفروع = 101,

        خصم_لتحويل_بين_الفروع = 102

    }

    internal enum ProfitMethods
    {

        averageCost = 0,

        lastPurchaseCost = 1,

        percentageOfPrice = 2,

        fixedValue = 3

    }

    public enum SalesTicketsPrintingItemsBehaviorEnum
    {

        [System.ComponentModel.Description("By Sum (Pharmacies - Pharmafly) \'By Sum Alphabetically ordered (Order By Items.Name)")]
        BySumAlphabetOrdered = 0,

        [System.ComponentModel.Description("As Entered (Storefly Mainly) sort by PosItems.Id")]
        AsEntered = 1,

        [System.ComponentModel.Description("As entered Alphabetically ordered (Order By Items.Name)")]
        AsEnteredAlphabetOrdered = 2
    }

    public enum SalesTypeEnum
    {

        Sales = 0,

        Return = 1
    }

    public static class Vat
    {

        public static string Name;

        public static string VatRegistrationNumber;

        public static double VatPercent;

        public static bool OnSales;

        public static bool OnPurchases;

    }

    internal interface iAcceptCustomer
    {

        void _ActivateCustomer(int CustomerId, CustomerType customerType);

    }

    internal interface iAcceptTable
    {

        void _ActivateTable(string TableId);

    }

}

namespace RSD.AcceptDispatchService
{

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [ServiceContractAttribute(Namespace = "http://dtts.sfda.gov.sa/AcceptDispatchService", ConfigurationName = "RSD.AcceptDispatchService.AcceptDispatchService")]
    internal interface AcceptDispatchService
    {

        [OperationContractAttribute(Action = "http://dtts.sfda.gov.sa/AcceptDispatchService/AcceptDispatchService/notifyAcceptRequest", ReplyAction = "http://dtts.sfda.gov.sa/AcceptDispatchService/AcceptDispatchService/notifyAcceptResponse")]
        [FaultContractAttribute(typeof(faultBean), Action = "http://dtts.sfda.gov.sa/AcceptDispatchService/AcceptDispatchService/notifyAccept/Fault/ServiceError", Name = "ServiceError")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        Task<notifyAcceptResponse> notifyAcceptAsync(notifyAcceptRequest request);

    }

}

namespace RSD.AcceptService
{

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [ServiceContractAttribute(Namespace = "http://dtts.sfda.gov.sa/AcceptService", ConfigurationName = "RSD.AcceptService.AcceptService")]
    internal interface AcceptService
    {

        [OperationContractAttribute(Action = "http://dtts.sfda.gov.sa/AcceptService/AcceptService/notifyAcceptRequest", ReplyAction = "http://dtts.sfda.gov.sa/AcceptService/AcceptService/notifyAcceptResponse")]
        [FaultContractAttribute(typeof(faultBean), Action = "http://dtts.sfda.gov.sa/AcceptService/AcceptService/notifyAccept/Fault/ServiceError", Name = "ServiceError")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        Task<notifyAcceptResponse> notifyAcceptAsync(notifyAcceptRequest request);

    }

}

namespace RSD.CheckStatusService
{

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [ServiceContractAttribute(Namespace = "http://dtts.sfda.gov.sa/CheckStatusService", ConfigurationName = "RSD.CheckStatusService.CheckStatusService")]
    internal interface CheckStatusService
    {

        [OperationContractAttribute(Action = "http://dtts.sfda.gov.sa/CheckStatusService/CheckStatusService/notifyCheckStatusRequest", ReplyAction = "http://dtts.sfda.gov.sa/CheckStatusService/CheckStatusService/notifyCheckStatusResponse")]
        [FaultContractAttribute(typeof(faultBean), Action = "http://dtts.sfda.gov.sa/CheckStatusService/CheckStatusService/notifyCheckStatus/Fault/ServiceError", Name = "ServiceError")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        [ServiceKnownType(typeof(productResponse))]
        Task<notifyCheckStatusResponse> notifyCheckStatusAsync(notifyCheckStatusRequest request);

    }

}

namespace RSD.CityListService
{

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [ServiceContractAttribute(Namespace = "http://dtts.sfda.gov.sa/CityListService", ConfigurationName = "RSD.CityListService.CityListService")]
    internal interface CityListService
    {

        [OperationContractAttribute(Action = "http://dtts.sfda.gov.sa/CityListService/CityListService/getCityListRequest", ReplyAction = "http://dtts.sfda.gov.sa/CityListService/CityListService/getCityListResponse")]
        [FaultContractAttribute(typeof(faultBean), Action = "http://dtts.sfda.gov.sa/CityListService/CityListService/getCityList/Fault/ServiceError", Name = "ServiceError")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        Task<getCityListResponse> getCityListAsync(getCityListRequest request);

    }

}

namespace RSD.CountryListService
{

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [ServiceContractAttribute(Namespace = "http://dtts.sfda.gov.sa/CountryListService", ConfigurationName = "RSD.CountryListService.CountryListService")]
    internal interface CountryListService
    {

        [OperationContractAttribute(Action = "http://dtts.sfda.gov.sa/CountryListService/CountryListService/getCountryListRequest", ReplyAction = "http://dtts.sfda.gov.sa/CountryListService/CountryListService/getCountryListResponse")]
        [FaultContractAttribute(typeof(faultBean), Action = "http://dtts.sfda.gov.sa/CountryListService/CountryListService/getCountryList/Fault/ServiceError", Name = "ServiceError")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        Task<getCountryListResponse> getCountryListAsync(getCountryListRequest request);

    }

}

namespace RSD.DeactivationCancelService
{

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [ServiceContractAttribute(Namespace = "http://dtts.sfda.gov.sa/DeactivationCancelService", ConfigurationName = "RSD.DeactivationCancelService.DeactivationCancelService")]
    internal interface DeactivationCancelService
    {

        [OperationContractAttribute(Action = "http://dtts.sfda.gov.sa/DeactivationCancelService/DeactivationCancelService/notifyDeactivationCancelRequest", ReplyAction = "http://dtts.sfda.gov.sa/DeactivationCancelService/DeactivationCancelService/notifyDeactivationCancelResponse")]
        [FaultContractAttribute(typeof(faultBean), Action = "http://dtts.sfda.gov.sa/DeactivationCancelService/DeactivationCancelService/notifyDeactivationCancel/Fault/ServiceError", Name = "ServiceError")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        Task<notifyDeactivationCancelResponse> notifyDeactivationCancelAsync(notifyDeactivationCancelRequest request);

    }

}

namespace RSD.DeactivationService
{

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [ServiceContractAttribute(Namespace = "http://dtts.sfda.gov.sa/DeactivationService", ConfigurationName = "RSD.DeactivationService.DeactivationService")]
    internal interface DeactivationService
    {

        [OperationContractAttribute(Action = "http://dtts.sfda.gov.sa/DeactivationService/DeactivationService/notifyDeactivationRequest", ReplyAction = "http://dtts.sfda.gov.sa/DeactivationService/DeactivationService/notifyDeactivationResponse")]
        [FaultContractAttribute(typeof(faultBean), Action = "http://dtts.sfda.gov.sa/DeactivationService/DeactivationService/notifyDeactivation/Fault/ServiceError", Name = "ServiceError")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        Task<notifyDeactivationResponse> notifyDeactivationAsync(notifyDeactivationRequest request);

    }

}

namespace RSD.DispatchDetailService
{

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [ServiceContractAttribute(Namespace = "http://dtts.sfda.gov.sa/DispatchDetailService", ConfigurationName = "RSD.DispatchDetailService.DispatchDetailService")]
    internal interface DispatchDetailService
    {

        [OperationContractAttribute(Action = "http://dtts.sfda.gov.sa/DispatchDetailService/DispatchDetailService/notifyAcceptRequest", ReplyAction = "http://dtts.sfda.gov.sa/DispatchDetailService/DispatchDetailService/notifyAcceptResponse")]
        [FaultContractAttribute(typeof(faultBean), Action = "http://dtts.sfda.gov.sa/DispatchDetailService/DispatchDetailService/notifyAccept/Fault/ServiceError", Name = "ServiceError")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        Task<notifyAcceptResponse> notifyAcceptAsync(notifyAcceptRequest request);

    }

}

namespace RSD.DrugListService
{

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [ServiceContractAttribute(Namespace = "http://dtts.sfda.gov.sa/DrugListService", ConfigurationName = "RSD.DrugListService.DrugListService")]
    internal interface DrugListService
    {

        [OperationContractAttribute(Action = "http://dtts.sfda.gov.sa/DrugListService/DrugListService/getDrugListRequest", ReplyAction = "http://dtts.sfda.gov.sa/DrugListService/DrugListService/getDrugListResponse")]
        [FaultContractAttribute(typeof(faultBean), Action = "http://dtts.sfda.gov.sa/DrugListService/DrugListService/getDrugList/Fault/ServiceError", Name = "ServiceError")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        Task<getDrugListResponse> getDrugListAsync(getDrugListRequest request);

    }

}

namespace RSD.ErrorCodeListService
{

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [ServiceContractAttribute(Namespace = "http://dtts.sfda.gov.sa/ErrorCodeListService", ConfigurationName = "RSD.ErrorCodeListService.ErrorCodeListService")]
    internal interface ErrorCodeListService
    {

        [OperationContractAttribute(Action = "http://dtts.sfda.gov.sa/ErrorCodeListService/ErrorCodeListService/getErrorCodeListRequest", ReplyAction = "http://dtts.sfda.gov.sa/ErrorCodeListService/ErrorCodeListService/getErrorCodeListResponse")]
        [FaultContractAttribute(typeof(faultBean), Action = "http://dtts.sfda.gov.sa/ErrorCodeListService/ErrorCodeListService/getErrorCodeList/Fault/ServiceError", Name = "ServiceError")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        Task<getErrorCodeListResponse> getErrorCodeListAsync(getErrorCodeListRequest request);

    }

}

namespace RSD.PackageDownloadService
{

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [ServiceContractAttribute(Namespace = "http://dtts.sfda.gov.sa/PackageDownloadService", ConfigurationName = "RSD.PackageDownloadService.PackageDownloadService")]
    internal interface PackageDownloadService
    {

        [OperationContractAttribute(Action = "http://dtts.sfda.gov.sa/PackageDownloadService/PackageDownloadService/downloadFileRequest", ReplyAction = "http://dtts.sfda.gov.sa/PackageDownloadService/PackageDownloadService/downloadFileResponse")]
        [FaultContractAttribute(typeof(faultBean), Action = "http://dtts.sfda.gov.sa/PackageDownloadService/PackageDownloadService/downloadFile/Fault/ServiceError", Name = "ServiceError")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        Task<downloadFileResponse> downloadFileAsync(downloadFileRequest request);

    }

}

namespace RSD.PackageQueryService
{

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [ServiceContractAttribute(Namespace = "http://dtts.sfda.gov.sa/PackageQueryService", ConfigurationName = "RSD.PackageQueryService.PackageQueryService")]
    internal interface PackageQueryService
    {

        [OperationContractAttribute(Action = "http://dtts.sfda.gov.sa/PackageQueryService/PackageQueryService/packageQueryRequest", ReplyAction = "http://dtts.sfda.gov.sa/PackageQueryService/PackageQueryService/packageQueryResponse")]
        [FaultContractAttribute(typeof(faultBean), Action = "http://dtts.sfda.gov.sa/PackageQueryService/PackageQueryService/packageQuery/Fault/ServiceError", Name = "ServiceError")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        Task<packageQueryResponse> packageQueryAsync(packageQueryRequest request);

    }

}

namespace RSD.PackageUploadService
{

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [ServiceContractAttribute(Namespace = "http://dtts.sfda.gov.sa/PackageUploadService", ConfigurationName = "RSD.PackageUploadService.PackageUploadService")]
    internal interface PackageUploadService
    {

        [OperationContractAttribute(Action = "http://dtts.sfda.gov.sa/PackageUploadService/PackageUploadService/uploadFileRequest", ReplyAction = "http://dtts.sfda.gov.sa/PackageUploadService/PackageUploadService/uploadFileResponse")]
        [FaultContractAttribute(typeof(faultBean), Action = "http://dtts.sfda.gov.sa/PackageUploadService/PackageUploadService/uploadFile/Fault/ServiceError", Name = "ServiceError")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        Task<uploadFileResponse> uploadFileAsync(uploadFileRequest request);

    }

}

namespace RSD.PharmacySaleCancelService
{

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [ServiceContractAttribute(Namespace = "http://dtts.sfda.gov.sa/PharmacySaleCancelService", ConfigurationName = "RSD.PharmacySaleCancelService.PharmacySaleCancelService")]
    internal interface PharmacySaleCancelService
    {

        [OperationContractAttribute(Action = "http://dtts.sfda.gov.sa/PharmacySaleCancelService/PharmacySaleCancelService/notifyPharmacySaleCancelRequest", ReplyAction = "http://dtts.sfda.gov.sa/PharmacySaleCancelService/PharmacySaleCancelService/notifyPharmacySaleCancelResponse")]
        [FaultContractAttribute(typeof(faultBean), Action = "http://dtts.sfda.gov.sa/PharmacySaleCancelService/PharmacySaleCancelService/notifyPharmacySaleCancel/Fault/ServiceError", Name = "ServiceError")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        Task<notifyPharmacySaleCancelResponse> notifyPharmacySaleCancelAsync(notifyPharmacySaleCancelRequest request);

    }

}

namespace RSD.PharmacySaleService
{

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [ServiceContractAttribute(Namespace = "http://dtts.sfda.gov.sa/PharmacySaleService", ConfigurationName = "RSD.PharmacySaleService.PharmacySaleService")]
    internal interface PharmacySaleService
    {

        [OperationContractAttribute(Action = "http://dtts.sfda.gov.sa/PharmacySaleService/PharmacySaleService/notifyPharmacySaleRequest", ReplyAction = "http://dtts.sfda.gov.sa/PharmacySaleService/PharmacySaleService/notifyPharmacySaleResponse")]
        [FaultContractAttribute(typeof(faultBean), Action = "http://dtts.sfda.gov.sa/PharmacySaleService/PharmacySaleService/notifyPharmacySale/Fault/ServiceError", Name = "ServiceError")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        Task<notifyPharmacySaleResponse> notifyPharmacySaleAsync(notifyPharmacySaleRequest request);

    }

}

namespace RSD.ReturnService
{

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [ServiceContractAttribute(Namespace = "http://dtts.sfda.gov.sa/ReturnService", ConfigurationName = "RSD.ReturnService.ReturnService")]
    internal interface ReturnService
    {

        [OperationContractAttribute(Action = "http://dtts.sfda.gov.sa/ReturnService/ReturnService/notifyReturnRequest", ReplyAction = "http://dtts.sfda.gov.sa/ReturnService/ReturnService/notifyReturnResponse")]
        [FaultContractAttribute(typeof(faultBean), Action = "http://dtts.sfda.gov.sa/ReturnService/ReturnService/notifyReturn/Fault/ServiceError", Name = "ServiceError")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        Task<notifyReturnResponse> notifyReturnAsync(notifyReturnRequest request);

    }

}

namespace RSD.StakeholderListService
{

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [ServiceContractAttribute(Namespace = "http://dtts.sfda.gov.sa/StakeholderListService", ConfigurationName = "RSD.StakeholderListService.StakeholderListService")]
    internal interface StakeholderListService
    {

        [OperationContractAttribute(Action = "http://dtts.sfda.gov.sa/StakeholderListService/StakeholderListService/getStakeholderListRequest", ReplyAction = "http://dtts.sfda.gov.sa/StakeholderListService/StakeholderListService/getStakeholderListResponse")]
        [FaultContractAttribute(typeof(faultBean), Action = "http://dtts.sfda.gov.sa/StakeholderListService/StakeholderListService/getStakeholderList/Fault/ServiceError", Name = "ServiceError")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        Task<getStakeholderListResponse> getStakeholderListAsync(getStakeholderListRequest request);

    }

}

namespace RSD.TransferCancelService
{

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [ServiceContractAttribute(Namespace = "http://dtts.sfda.gov.sa/TransferCancelService", ConfigurationName = "RSD.TransferCancelService.TransferCancelService")]
    internal interface TransferCancelService
    {

        [OperationContractAttribute(Action = "http://dtts.sfda.gov.sa/TransferCancelService/TransferCancelService/notifyTransferCancelRequest", ReplyAction = "http://dtts.sfda.gov.sa/TransferCancelService/TransferCancelService/notifyTransferCancelResponse")]
        [FaultContractAttribute(typeof(faultBean), Action = "http://dtts.sfda.gov.sa/TransferCancelService/TransferCancelService/notifyTransferCancel/Fault/ServiceError", Name = "ServiceError")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        Task<notifyTransferCancelResponse> notifyTransferCancelAsync(notifyTransferCancelRequest request);

    }

}

namespace RSD.TransferService
{

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [ServiceContractAttribute(Namespace = "http://dtts.sfda.gov.sa/TransferService", ConfigurationName = "RSD.TransferService.TransferService")]
    internal interface TransferService
    {

        [OperationContractAttribute(Action = "http://dtts.sfda.gov.sa/TransferService/TransferService/notifyTransferRequest", ReplyAction = "http://dtts.sfda.gov.sa/TransferService/TransferService/notifyTransferResponse")]
        [FaultContractAttribute(typeof(faultBean), Action = "http://dtts.sfda.gov.sa/TransferService/TransferService/notifyTransfer/Fault/ServiceError", Name = "ServiceError")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        Task<notifyTransferResponse> notifyTransferAsync(notifyTransferRequest request);

    }

}
