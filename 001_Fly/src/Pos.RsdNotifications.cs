/*
 * Reports a pharmacy sale, or the cancellation of one, to the RSD web services through generated
 * WCF clients, and tells the cashier the outcome in a balloon notification. Both methods follow
 * the same path: set the process-wide TLS options, fill the generated request object from their
 * arguments, check that an RSD login is configured, attach the stored credentials, call the
 * service, and map each exception type to its own message. They are async void, so callers cannot
 * await them, and the result is known only from the balloon.
 */
using System;

// Framework
// Models
using Privemex.Framework;
using Microsoft.CSharp;
using Microsoft.Win32;
// WPF
using System.Windows;
using System.Windows.Controls;
// System
using System.Runtime.CompilerServices;
using System.Windows.Media; // Color type
using System.Windows.Media.Animation;

namespace Fly;

public partial class Pos : iAcceptCustomer, IPosWindow
{
    /// <summary>
    /// Builds a cancel request keyed by SalesID and awaits the service call without blocking the
    /// caller's thread.
    /// </summary>
    async void RSDSalesCancelNotify(RSD.PharmacySaleCancelService.product[] Products, long SalesID, string ToGLN = "0000000000000")
    {
        var msg = new IdeaMessage();

        // ServicePointManager settings are static, so they apply to every later connection in the
        // process, not just this call; the flags allow TLS 1.0, 1.1 and 1.2 for the handshake.
        System.Net.ServicePointManager.Expect100Continue = true;
        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

        // ====== إعدادات الخدمة (Service creation) ======
        var serviceRequest = new RSD.PharmacySaleCancelService.notifyPharmacySaleCancelRequest();
        var requestBody = new RSD.PharmacySaleCancelService.pharmacySaleCancelServiceRequest();
        serviceRequest.PharmacySaleCancelServiceRequest = requestBody;

        requestBody.TOGLN = ToGLN;
        // The sale number is sent as its plain decimal text, e.g. SalesID 1234 becomes "1234".
        requestBody.PRESCRIPTIONID = SalesID.ToString();
        requestBody.PRODUCTLIST = Products;


        using (var service = new RSD.PharmacySaleCancelService.PharmacySaleCancelServiceClient())
        {

            // The login is checked only after the client is created, so this early return still
            // runs the using block's Dispose, and no request is sent without a login.
            if (Settings.RSDLogin.Length == 0)
            {
                msg.BalloonNotify(TranslateExtension.Translate("error"), "RSD login not found", 5);
                return;
            };

            service.ClientCredentials.UserName.UserName = Settings.RSDLogin;
            service.ClientCredentials.UserName.Password = Settings.RSDPassword;

            try
            {
                await service.notifyPharmacySaleCancelAsync(serviceRequest);

                msg.BalloonNotify(TranslateExtension.Translate("success"), "RSD sales notify success", 5, default(IdeaMessage.DialogIcons), IdeaSettings.ThemeCurrent.AccentColor2);

                return;
            }  // حالات الخطأ المعروفة في الخدمة
            catch (System.ServiceModel.Security.MessageSecurityException)
            {
                // MessageSecurityException and FaultException both derive from
                // CommunicationException, so their catch blocks must come before the
                // CommunicationException one to be reached; a message-security failure is shown as
                // a login or password error.
                msg.BalloonNotify(TranslateExtension.Translate("error"), "RSD Login/Password Error", 5, IdeaMessage.DialogIcons.error);

                return;
            }
            catch (System.ServiceModel.FaultException e)
            {
                msg.BalloonNotify("RSD FaultException", e.Message, 5, IdeaMessage.DialogIcons.error);
                return;
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                msg.BalloonNotify("RSD CommunicationException", e.Message, 5, IdeaMessage.DialogIcons.error);
                return;
            }
            // أي استثناء آخر غير متوقع
            catch (Exception e)
            {
                // Anything that is not a CommunicationException ends here with its message shown,
                // such as a TimeoutException from the call.
                msg.BalloonNotify("RSD Exception:", e.Message, 5, IdeaMessage.DialogIcons.error);
                return;
            }
            finally
            {
                // A faulted WCF client throws when it is closed, and the using block closes it on
                // Dispose right after this; aborting first lets Dispose finish quietly.
                if (service.State == System.ServiceModel.CommunicationState.Faulted) service.Abort();
            }
        }
    }

    /// <summary>
    /// Same flow as RSDSalesCancelNotify, but for a completed sale, with the sale date and the
    /// doctor and patient identifiers added to the request.
    /// </summary>
    private async void RSDSalesNotify(RSD.PharmacySaleService.product[] Products, long SalesID, DateTime SalesDate, string DoctorID = "0000000000000", string ToGLN = "0000000000000", string PatientNationalID = "0000000000000")
    {
        var msg = new IdeaMessage();

        System.Net.ServicePointManager.Expect100Continue = true;
        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

        // ====== إعدادات الخدمة (Service creation) ======
        var serviceRequest = new RSD.PharmacySaleService.notifyPharmacySaleRequest();
        var requestBody = new RSD.PharmacySaleService.pharmacySaleServiceRequest();
        serviceRequest.PharmacySaleServiceRequest = requestBody;

        requestBody.TOGLN = ToGLN;
        // SalesDate is sent as the prescription date, and the doctor and patient IDs are sent as
        // given, defaults included.
        requestBody.PRESCRIPTIONDATE = SalesDate;
        requestBody.PATIENTNATIONALID = PatientNationalID;
        requestBody.DOCTORID = DoctorID;
        requestBody.PRESCRIPTIONID = SalesID.ToString();
        requestBody.PRODUCTLIST = Products;



        using (var service = new RSD.PharmacySaleService.PharmacySaleServiceClient())
        {

            if (Settings.RSDLogin.Length == 0)
            {
                msg.BalloonNotify(TranslateExtension.Translate("error"), "RSD login not found", 5);
                return;
            };

            service.ClientCredentials.UserName.UserName = Settings.RSDLogin;
            service.ClientCredentials.UserName.Password = Settings.RSDPassword;

            try
            {
                await service.notifyPharmacySaleAsync(serviceRequest);

                msg.BalloonNotify(TranslateExtension.Translate("success"), "RSD sales notify success", 5, default(IdeaMessage.DialogIcons), IdeaSettings.ThemeCurrent.AccentColor2);

                return;
            }
            // حالات الخطأ المعروفة في الخدمة
            catch (System.ServiceModel.Security.MessageSecurityException)
            {
                msg.BalloonNotify(TranslateExtension.Translate("error"), "RSD Login/Password Error", 5, IdeaMessage.DialogIcons.error);

                return;
            }
            catch (System.ServiceModel.FaultException e)
            {
                msg.BalloonNotify("RSD FaultException", e.Message, 5, IdeaMessage.DialogIcons.error);
                return;
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                msg.BalloonNotify("RSD CommunicationException", e.Message, 5, IdeaMessage.DialogIcons.error);
                return;
            }
            // أي استثناء آخر غير متوقع
            catch (Exception e)
            {
                msg.BalloonNotify("RSD Exception:", e.Message, 5, IdeaMessage.DialogIcons.error);
                return;
            }
            finally
            {
                // As in the cancel method, a faulted client is aborted so that the using block's
                // Dispose does not throw.
                if (service.State == System.ServiceModel.CommunicationState.Faulted) service.Abort();
            }
        }
    }





}
