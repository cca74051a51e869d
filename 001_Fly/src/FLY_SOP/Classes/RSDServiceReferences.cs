// Service-reference types (svcutil, XmlSerializer format) for the RSD services' contracts in Source/Core/CoreTypes.cs.
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace RSD.AcceptDispatchService
{
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/AcceptDispatchService")]
    public partial class faultBean { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "notifyAccept", WrapperNamespace = "http://dtts.sfda.gov.sa/AcceptDispatchService", IsWrapped = true)]
    public partial class notifyAcceptRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public acceptDispatchServiceRequest AcceptDispatchServiceRequest;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "notifyAcceptResponse", WrapperNamespace = "http://dtts.sfda.gov.sa/AcceptDispatchService", IsWrapped = true)]
    public partial class notifyAcceptResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public acceptDispatchServiceResponse AcceptDispatchServiceResponse;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/AcceptDispatchService")]
    public partial class acceptDispatchServiceRequest { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/AcceptDispatchService")]
    public partial class acceptDispatchServiceResponse { }
}

namespace RSD.AcceptService
{
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/AcceptService")]
    public partial class faultBean { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "notifyAccept", WrapperNamespace = "http://dtts.sfda.gov.sa/AcceptService", IsWrapped = true)]
    public partial class notifyAcceptRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public acceptServiceRequest AcceptServiceRequest;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "notifyAcceptResponse", WrapperNamespace = "http://dtts.sfda.gov.sa/AcceptService", IsWrapped = true)]
    public partial class notifyAcceptResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public acceptServiceResponse AcceptServiceResponse;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/AcceptService")]
    public partial class acceptServiceRequest { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/AcceptService")]
    public partial class acceptServiceResponse { }
}

namespace RSD.CheckStatusService
{
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/CheckStatusService")]
    public partial class faultBean { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "notifyCheckStatus", WrapperNamespace = "http://dtts.sfda.gov.sa/CheckStatusService", IsWrapped = true)]
    public partial class notifyCheckStatusRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public checkStatusServiceRequest CheckStatusServiceRequest;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "notifyCheckStatusResponse", WrapperNamespace = "http://dtts.sfda.gov.sa/CheckStatusService", IsWrapped = true)]
    public partial class notifyCheckStatusResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public checkStatusServiceResponse CheckStatusServiceResponse;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/CheckStatusService")]
    public partial class checkStatusServiceRequest { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/CheckStatusService")]
    public partial class checkStatusServiceResponse { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/CheckStatusService")]
    public partial class productResponse { }
}

namespace RSD.CityListService
{
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/CityListService")]
    public partial class faultBean { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "getCityList", WrapperNamespace = "http://dtts.sfda.gov.sa/CityListService", IsWrapped = true)]
    public partial class getCityListRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public cityListServiceRequest CityListServiceRequest;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "getCityListResponse", WrapperNamespace = "http://dtts.sfda.gov.sa/CityListService", IsWrapped = true)]
    public partial class getCityListResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public cityListServiceResponse CityListServiceResponse;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/CityListService")]
    public partial class cityListServiceRequest { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/CityListService")]
    public partial class cityListServiceResponse { }
}

namespace RSD.CountryListService
{
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/CountryListService")]
    public partial class faultBean { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "getCountryList", WrapperNamespace = "http://dtts.sfda.gov.sa/CountryListService", IsWrapped = true)]
    public partial class getCountryListRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public countryListServiceRequest CountryListServiceRequest;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "getCountryListResponse", WrapperNamespace = "http://dtts.sfda.gov.sa/CountryListService", IsWrapped = true)]
    public partial class getCountryListResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public countryListServiceResponse CountryListServiceResponse;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/CountryListService")]
    public partial class countryListServiceRequest { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/CountryListService")]
    public partial class countryListServiceResponse { }
}

namespace RSD.DeactivationCancelService
{
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/DeactivationCancelService")]
    public partial class faultBean { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "notifyDeactivationCancel", WrapperNamespace = "http://dtts.sfda.gov.sa/DeactivationCancelService", IsWrapped = true)]
    public partial class notifyDeactivationCancelRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public deactivationCancelServiceRequest DeactivationCancelServiceRequest;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "notifyDeactivationCancelResponse", WrapperNamespace = "http://dtts.sfda.gov.sa/DeactivationCancelService", IsWrapped = true)]
    public partial class notifyDeactivationCancelResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public deactivationCancelServiceResponse DeactivationCancelServiceResponse;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/DeactivationCancelService")]
    public partial class deactivationCancelServiceRequest { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/DeactivationCancelService")]
    public partial class deactivationCancelServiceResponse { }
}

namespace RSD.DeactivationService
{
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/DeactivationService")]
    public partial class faultBean { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "notifyDeactivation", WrapperNamespace = "http://dtts.sfda.gov.sa/DeactivationService", IsWrapped = true)]
    public partial class notifyDeactivationRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public deactivationServiceRequest DeactivationServiceRequest;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "notifyDeactivationResponse", WrapperNamespace = "http://dtts.sfda.gov.sa/DeactivationService", IsWrapped = true)]
    public partial class notifyDeactivationResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public deactivationServiceResponse DeactivationServiceResponse;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/DeactivationService")]
    public partial class deactivationServiceRequest { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/DeactivationService")]
    public partial class deactivationServiceResponse { }
}

namespace RSD.DispatchDetailService
{
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/DispatchDetailService")]
    public partial class faultBean { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "notifyAccept", WrapperNamespace = "http://dtts.sfda.gov.sa/DispatchDetailService", IsWrapped = true)]
    public partial class notifyAcceptRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public dispatchDetailServiceRequest DispatchDetailServiceRequest;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "notifyAcceptResponse", WrapperNamespace = "http://dtts.sfda.gov.sa/DispatchDetailService", IsWrapped = true)]
    public partial class notifyAcceptResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public dispatchDetailServiceResponse DispatchDetailServiceResponse;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/DispatchDetailService")]
    public partial class dispatchDetailServiceRequest { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/DispatchDetailService")]
    public partial class dispatchDetailServiceResponse { }
}

namespace RSD.DrugListService
{
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/DrugListService")]
    public partial class faultBean { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "getDrugList", WrapperNamespace = "http://dtts.sfda.gov.sa/DrugListService", IsWrapped = true)]
    public partial class getDrugListRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public drugListServiceRequest DrugListServiceRequest;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "getDrugListResponse", WrapperNamespace = "http://dtts.sfda.gov.sa/DrugListService", IsWrapped = true)]
    public partial class getDrugListResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public drugListServiceResponse DrugListServiceResponse;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/DrugListService")]
    public partial class drugListServiceRequest { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/DrugListService")]
    public partial class drugListServiceResponse { }
}

namespace RSD.ErrorCodeListService
{
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/ErrorCodeListService")]
    public partial class faultBean { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "getErrorCodeList", WrapperNamespace = "http://dtts.sfda.gov.sa/ErrorCodeListService", IsWrapped = true)]
    public partial class getErrorCodeListRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public errorCodeListServiceRequest ErrorCodeListServiceRequest;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "getErrorCodeListResponse", WrapperNamespace = "http://dtts.sfda.gov.sa/ErrorCodeListService", IsWrapped = true)]
    public partial class getErrorCodeListResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public errorCodeListServiceResponse ErrorCodeListServiceResponse;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/ErrorCodeListService")]
    public partial class errorCodeListServiceRequest { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/ErrorCodeListService")]
    public partial class errorCodeListServiceResponse { }
}

namespace RSD.PackageDownloadService
{
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/PackageDownloadService")]
    public partial class faultBean { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "downloadFile", WrapperNamespace = "http://dtts.sfda.gov.sa/PackageDownloadService", IsWrapped = true)]
    public partial class downloadFileRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public packageDownloadServiceRequest PackageDownloadServiceRequest;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "downloadFileResponse", WrapperNamespace = "http://dtts.sfda.gov.sa/PackageDownloadService", IsWrapped = true)]
    public partial class downloadFileResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public packageDownloadServiceResponse PackageDownloadServiceResponse;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/PackageDownloadService")]
    public partial class packageDownloadServiceRequest { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/PackageDownloadService")]
    public partial class packageDownloadServiceResponse { }
}

namespace RSD.PackageQueryService
{
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/PackageQueryService")]
    public partial class faultBean { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "packageQuery", WrapperNamespace = "http://dtts.sfda.gov.sa/PackageQueryService", IsWrapped = true)]
    public partial class packageQueryRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public packageQueryServiceRequest PackageQueryServiceRequest;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "packageQueryResponse", WrapperNamespace = "http://dtts.sfda.gov.sa/PackageQueryService", IsWrapped = true)]
    public partial class packageQueryResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public packageQueryServiceResponse PackageQueryServiceResponse;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/PackageQueryService")]
    public partial class packageQueryServiceRequest { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/PackageQueryService")]
    public partial class packageQueryServiceResponse { }
}

namespace RSD.PackageUploadService
{
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/PackageUploadService")]
    public partial class faultBean { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "uploadFile", WrapperNamespace = "http://dtts.sfda.gov.sa/PackageUploadService", IsWrapped = true)]
    public partial class uploadFileRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public packageUploadServiceRequest PackageUploadServiceRequest;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "uploadFileResponse", WrapperNamespace = "http://dtts.sfda.gov.sa/PackageUploadService", IsWrapped = true)]
    public partial class uploadFileResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public packageUploadServiceResponse PackageUploadServiceResponse;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/PackageUploadService")]
    public partial class packageUploadServiceRequest { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/PackageUploadService")]
    public partial class packageUploadServiceResponse { }
}

namespace RSD.PharmacySaleCancelService
{
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/PharmacySaleCancelService")]
    public partial class faultBean { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "notifyPharmacySaleCancel", WrapperNamespace = "http://dtts.sfda.gov.sa/PharmacySaleCancelService", IsWrapped = true)]
    public partial class notifyPharmacySaleCancelRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public pharmacySaleCancelServiceRequest PharmacySaleCancelServiceRequest;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "notifyPharmacySaleCancelResponse", WrapperNamespace = "http://dtts.sfda.gov.sa/PharmacySaleCancelService", IsWrapped = true)]
    public partial class notifyPharmacySaleCancelResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public pharmacySaleCancelServiceResponse PharmacySaleCancelServiceResponse;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/PharmacySaleCancelService")]
    public partial class pharmacySaleCancelServiceRequest
    {
        private string tOGLNField;
        private string pRESCRIPTIONIDField;
        private product[] pRODUCTLISTField;
        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 0)]
        public string TOGLN { get { return this.tOGLNField; } set { this.tOGLNField = value; } }
        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 1)]
        public string PRESCRIPTIONID { get { return this.pRESCRIPTIONIDField; } set { this.pRESCRIPTIONIDField = value; } }
        [XmlArray(Form = XmlSchemaForm.Unqualified, Order = 2)]
        [XmlArrayItem("PRODUCT", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public product[] PRODUCTLIST { get { return this.pRODUCTLISTField; } set { this.pRODUCTLISTField = value; } }
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/PharmacySaleCancelService")]
    public partial class pharmacySaleCancelServiceResponse { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/PharmacySaleCancelService")]
    public partial class product
    {
        private string gTINField;
        private string sNField;
        private string bNField;
        private DateTime xDField;
        private bool xDSpecifiedField;
        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 0)]
        public string GTIN { get { return this.gTINField; } set { this.gTINField = value; } }
        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 1)]
        public string SN { get { return this.sNField; } set { this.sNField = value; } }
        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 2)]
        public string BN { get { return this.bNField; } set { this.bNField = value; } }
        [XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "date", Order = 3)]
        public DateTime XD { get { return this.xDField; } set { this.xDField = value; } }
        [XmlIgnore]
        public bool XDSpecified { get { return this.xDSpecifiedField; } set { this.xDSpecifiedField = value; } }
    }
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    internal partial class PharmacySaleCancelServiceClient : ClientBase<PharmacySaleCancelService>, PharmacySaleCancelService
    {
        public PharmacySaleCancelServiceClient() { }
        public Task<notifyPharmacySaleCancelResponse> notifyPharmacySaleCancelAsync(notifyPharmacySaleCancelRequest request) { return base.Channel.notifyPharmacySaleCancelAsync(request); }
    }
}

namespace RSD.PharmacySaleService
{
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/PharmacySaleService")]
    public partial class faultBean { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "notifyPharmacySale", WrapperNamespace = "http://dtts.sfda.gov.sa/PharmacySaleService", IsWrapped = true)]
    public partial class notifyPharmacySaleRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public pharmacySaleServiceRequest PharmacySaleServiceRequest;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "notifyPharmacySaleResponse", WrapperNamespace = "http://dtts.sfda.gov.sa/PharmacySaleService", IsWrapped = true)]
    public partial class notifyPharmacySaleResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public pharmacySaleServiceResponse PharmacySaleServiceResponse;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/PharmacySaleService")]
    public partial class pharmacySaleServiceRequest
    {
        private string tOGLNField;
        private DateTime pRESCRIPTIONDATEField;
        private string pATIENTNATIONALIDField;
        private string dOCTORIDField;
        private string pRESCRIPTIONIDField;
        private product[] pRODUCTLISTField;
        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 0)]
        public string TOGLN { get { return this.tOGLNField; } set { this.tOGLNField = value; } }
        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 1)]
        public DateTime PRESCRIPTIONDATE { get { return this.pRESCRIPTIONDATEField; } set { this.pRESCRIPTIONDATEField = value; } }
        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 2)]
        public string PATIENTNATIONALID { get { return this.pATIENTNATIONALIDField; } set { this.pATIENTNATIONALIDField = value; } }
        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 3)]
        public string DOCTORID { get { return this.dOCTORIDField; } set { this.dOCTORIDField = value; } }
        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 4)]
        public string PRESCRIPTIONID { get { return this.pRESCRIPTIONIDField; } set { this.pRESCRIPTIONIDField = value; } }
        [XmlArray(Form = XmlSchemaForm.Unqualified, Order = 5)]
        [XmlArrayItem("PRODUCT", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public product[] PRODUCTLIST { get { return this.pRODUCTLISTField; } set { this.pRODUCTLISTField = value; } }
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/PharmacySaleService")]
    public partial class pharmacySaleServiceResponse { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/PharmacySaleService")]
    public partial class product
    {
        private string gTINField;
        private string sNField;
        private string bNField;
        private DateTime xDField;
        private bool xDSpecifiedField;
        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 0)]
        public string GTIN { get { return this.gTINField; } set { this.gTINField = value; } }
        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 1)]
        public string SN { get { return this.sNField; } set { this.sNField = value; } }
        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 2)]
        public string BN { get { return this.bNField; } set { this.bNField = value; } }
        [XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "date", Order = 3)]
        public DateTime XD { get { return this.xDField; } set { this.xDField = value; } }
        [XmlIgnore]
        public bool XDSpecified { get { return this.xDSpecifiedField; } set { this.xDSpecifiedField = value; } }
    }
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    internal partial class PharmacySaleServiceClient : ClientBase<PharmacySaleService>, PharmacySaleService
    {
        public PharmacySaleServiceClient() { }
        public Task<notifyPharmacySaleResponse> notifyPharmacySaleAsync(notifyPharmacySaleRequest request) { return base.Channel.notifyPharmacySaleAsync(request); }
    }
}

namespace RSD.ReturnService
{
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/ReturnService")]
    public partial class faultBean { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "notifyReturn", WrapperNamespace = "http://dtts.sfda.gov.sa/ReturnService", IsWrapped = true)]
    public partial class notifyReturnRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public returnServiceRequest ReturnServiceRequest;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "notifyReturnResponse", WrapperNamespace = "http://dtts.sfda.gov.sa/ReturnService", IsWrapped = true)]
    public partial class notifyReturnResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public returnServiceResponse ReturnServiceResponse;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/ReturnService")]
    public partial class returnServiceRequest { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/ReturnService")]
    public partial class returnServiceResponse { }
}

namespace RSD.StakeholderListService
{
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/StakeholderListService")]
    public partial class faultBean { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "getStakeholderList", WrapperNamespace = "http://dtts.sfda.gov.sa/StakeholderListService", IsWrapped = true)]
    public partial class getStakeholderListRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public stakeholderListServiceRequest StakeholderListServiceRequest;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "getStakeholderListResponse", WrapperNamespace = "http://dtts.sfda.gov.sa/StakeholderListService", IsWrapped = true)]
    public partial class getStakeholderListResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public stakeholderListServiceResponse StakeholderListServiceResponse;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/StakeholderListService")]
    public partial class stakeholderListServiceRequest { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/StakeholderListService")]
    public partial class stakeholderListServiceResponse { }
}

namespace RSD.TransferCancelService
{
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/TransferCancelService")]
    public partial class faultBean { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "notifyTransferCancel", WrapperNamespace = "http://dtts.sfda.gov.sa/TransferCancelService", IsWrapped = true)]
    public partial class notifyTransferCancelRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public transferCancelServiceRequest TransferCancelServiceRequest;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "notifyTransferCancelResponse", WrapperNamespace = "http://dtts.sfda.gov.sa/TransferCancelService", IsWrapped = true)]
    public partial class notifyTransferCancelResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public transferCancelServiceResponse TransferCancelServiceResponse;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/TransferCancelService")]
    public partial class transferCancelServiceRequest { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/TransferCancelService")]
    public partial class transferCancelServiceResponse { }
}

namespace RSD.TransferService
{
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/TransferService")]
    public partial class faultBean { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "notifyTransfer", WrapperNamespace = "http://dtts.sfda.gov.sa/TransferService", IsWrapped = true)]
    public partial class notifyTransferRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public transferServiceRequest TransferServiceRequest;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "notifyTransferResponse", WrapperNamespace = "http://dtts.sfda.gov.sa/TransferService", IsWrapped = true)]
    public partial class notifyTransferResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public transferServiceResponse TransferServiceResponse;
    }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/TransferService")]
    public partial class transferServiceRequest { }
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [XmlType(Namespace = "http://dtts.sfda.gov.sa/TransferService")]
    public partial class transferServiceResponse { }
}
