/*
 * Shows an applicant's saved registration details for review before payment, then sends the user
 * on to the payment page. The GET action looks up the record by the mobile number held in session
 * and copies the first row of the first result table into ViewBag entries for the view. It also
 * stores the applicant id and the registration and GST amounts in session, so it must run before
 * the redirect in the POST action for those values to be there.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Data;
using EntityLayer;
using BusinessLayer;
using System.Web.UI;
using System.Web.Services;
using System.Web.UI.HtmlControls;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
namespace ValraVik.Controllers
{
    public class PriviewDetailController : Controller
    {

        public ActionResult PriviewDetail()
        {
                clsGeneral objGeneral = new clsGeneral();
                // Session["MobileNo"] is set by the registration; without it the log-in page opens.
                if (Session["MobileNo"] == null)
                    return RedirectToAction("LoginDetail", "Login");
                // Only table 0, row 0 of the result is read below, so one row for this mobile
                // number is what the view shows.
                DataSet ds = objGeneral.GetPriviewDetail(Session["MobileNo"].ToString());

                ViewBag.ApplicantId = ds.Tables[0].Rows[0]["ApplicantId"].ToString();
                // The payment page reads the applicant id from the session.
                Session["ApplicantId"] = ViewBag.ApplicantId;
                ViewBag.CreatedDate = ds.Tables[0].Rows[0]["CreatedDate"].ToString();
                ViewBag.FullName = ds.Tables[0].Rows[0]["ApplicantName"].ToString();
                ViewBag.SchemeName = ds.Tables[0].Rows[0]["SchemeName"].ToString();
                ViewBag.SchemeCategory = ds.Tables[0].Rows[0]["Categoryname"].ToString();
                ViewBag.Gender = ds.Tables[0].Rows[0]["Gender"].ToString();
                ViewBag.FatherName = ds.Tables[0].Rows[0]["FatherName"].ToString();
                ViewBag.MobileNo = ds.Tables[0].Rows[0]["MobileNo"].ToString();
                ViewBag.DateOfBirth = ds.Tables[0].Rows[0]["DateOfBirth"].ToString();
                ViewBag.PanNo = ds.Tables[0].Rows[0]["PanNo"].ToString();
                ViewBag.MaritalStatus = ds.Tables[0].Rows[0]["MaritalStatus"].ToString();
                ViewBag.NomineeName = ds.Tables[0].Rows[0]["NomineeName"].ToString();
                ViewBag.RelationName = ds.Tables[0].Rows[0]["RelationName"].ToString();
                ViewBag.ApplicantAddress = ds.Tables[0].Rows[0]["ApplicantAddress"].ToString();
                ViewBag.DistrictName = ds.Tables[0].Rows[0]["DistrictName"].ToString();
                ViewBag.PinCode = ds.Tables[0].Rows[0]["PinCode"].ToString();
                ViewBag.BankName = ds.Tables[0].Rows[0]["BankName"].ToString();
                ViewBag.AccountHolderName = ds.Tables[0].Rows[0]["AccountHolderName"].ToString();
                ViewBag.AccountNo = ds.Tables[0].Rows[0]["AccountNo"].ToString();
                ViewBag.ifscCode = ds.Tables[0].Rows[0]["ifscCode"].ToString();
                // The registration and GST amounts come from appSettings as raw strings, unparsed;
                // a missing key gives null in both ViewBag and session.
                ViewBag.RegistrationAmount = System.Configuration.ConfigurationManager.AppSettings["RegistrationAmount"];
                Session["RegistrationAmount"] = ViewBag.RegistrationAmount;
                ViewBag.GstAmount = System.Configuration.ConfigurationManager.AppSettings["GstAmount"];
                Session["GstAmount"] = ViewBag.GstAmount;
                // Unlike the two amounts above, RegAmt comes from session, so it must already be
                // set there before this action runs, or ToString throws.
                ViewBag.RegAmt = Session["RegAmt"].ToString();
                ViewBag.PaymentType = ds.Tables[0].Rows[0]["PaymentType"].ToString();
                return View();
            
        }

        /// <summary>
        /// The post only redirects to the PaymentPage action, carrying nothing but the session
        /// values set by the GET action.
        /// </summary>
        [HttpPost]
        public ActionResult PriviewDetail(clsApplicantMaster objclsApplicantMaster, HttpPostedFileBase RegistrationDoc)
        {
            try
            {
                   return RedirectToAction("PaymentPage", "PaymentPage");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
