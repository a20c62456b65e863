/*
 * Handles applicant registration, sign-in and password recovery, carrying the mobile number, user
 * name and OTP between requests in session state. Registration posts a mobile number to Login,
 * which gets an OTP from the business layer, texts it through sendSMSToMember and redirects to
 * VerifyOTP. VerifyOTP saves the account and texts its credentials before sending the user on to
 * LoginDetail. Recovery follows the same shape through ForgetPassword and VerifyOTPForgatePass.
 * Each business call reports its outcome through the shape of the returned DataSet, where a "msg"
 * column means the request was refused and other columns carry data.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using BusinessLayer;
using EntityLayer;
using System.Data;
using System.Net;
using System.IO;
using Newtonsoft.Json;

namespace ValraVik.Controllers
{
    public class LoginController : Controller
    {
        // GET: /Login/
        public ActionResult Login()
        {
            return View();
        }

        /// <summary>
        /// First step of registration: checks the posted mobile number and, when the business layer
        /// issues an OTP, texts it and moves on to OTP entry.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [ValidateInput(true)]
        [AllowAnonymous]
        public ActionResult Login(clsSign objclsSign)
        {
            try
            {
                // When model validation fails, execution falls through to redisplay the form with
                // its validation errors.
                if (ModelState.IsValid)
                {
                    clsLogin objclsLogin = new clsLogin();
                    objclsLogin.UserIp = objclsLogin.GetIp();
                    // These session values are written before the mobile check, so every posting
                    // overwrites them even when the number is refused; VerifyOTP reads them back
                    // to build the new account.
                    Session["CreatedBy"] = objclsSign.MobileNo;
                    Session["UserName"] = objclsSign.UserName;
                    objclsLogin.MobileNo = objclsSign.MobileNo;
                    objclsLogin.RoleId = "1";
                    // The first table's columns decide the branch: "msg" means the number is
                    // already registered, and "OTPNo" carries a fresh OTP in row 0. A null or
                    // empty result matches neither branch, and the form is shown again without a
                    // message.
                    DataSet ds = objclsLogin.ValidateMobile(objclsLogin.MobileNo);

                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns.Contains("msg"))
                    {
                        ViewBag.Msg = "Mobile number is already registerd.";
                    }

                    else if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns.Contains("OTPNo"))
                    {
                        string OtpNo = ds.Tables[0].Rows[0]["OTPNo"].ToString();
                        Session["OTPNo"] = OtpNo;
                        Session["MobileNo"] = objclsLogin.MobileNo;
                        sendSMSToMember(objclsLogin.MobileNo, "Dear Applicant,  " + OtpNo + "  is the One Time Password (OTP) for your application request with ALVEVIO.\nPlease note that this OTP is valid for the next 15 minutes, only.\nOTPs are SECRET.DO NOT disclose it to anyone.", "YOUR_OTP_TEMPLATE_ID");
                        ViewBag.Msg = "OTP send successfully.";
                        ModelState.Clear();
                        return RedirectToAction("VerifyOTP", "Login");
                    }
                    
                }
                return View();
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends a text by building a GET URL from the SmsUrl app setting plus query parameters. It
        /// reads the response body to the end and discards it, so the caller blocks until the
        /// gateway answers and gets nothing back.
        /// </summary>
        public void sendSMSToMember(string mobile, string message, string templateId)
        {
            // Mobile and message are escaped with Uri.EscapeDataString so that spaces and the
            // newlines in the OTP text survive the query string; a null mobile or message becomes
            // an empty value.
            string url = System.Configuration.ConfigurationManager.AppSettings["SmsUrl"] + "/send.aspx?username=YOUR_SMS_USERNAME&pass=YOUR_SMS_PASSWORD&route=trans1&senderid=eALVEVIO&numbers=" + Uri.EscapeDataString(mobile ?? "") + "&message=" + Uri.EscapeDataString(message ?? "") + "&priority=11&e_id=YOUR_DLT_ENTITY_ID&t_id=" + templateId ?? "";
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            // GetResponse throws WebException for failed requests, and that exception propagates
            // into the calling action.
            HttpWebResponse rep = (HttpWebResponse)req.GetResponse();
            using (StreamReader sr = new StreamReader(rep.GetResponseStream()))
            {
                sr.ReadToEnd();
            }
        }

        [HttpGet]
        public ActionResult LoginDetail()
        {
            return View();
        }

        /// <summary>
        /// Signs in either a fixed staff account or a registered applicant.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [ValidateInput(true)]
        [AllowAnonymous]
        public ActionResult LoginDetail(clsLogin objclsLogin)
        {
            try
            {
                clsGeneral GenObject = new clsGeneral();
                // Staff accounts are tried first, in a fixed order, by matching the user name
                // against a literal and the password against an app setting. A match stores that
                // account's StaffSchemeId in session and goes to the booking report without
                // touching the database.
                if (objclsLogin.UserName == "Admin" && objclsLogin.Password == System.Configuration.ConfigurationManager.AppSettings["AdminPassword"])
                {
                    Session["StaffSchemeId"] = 0;
                    return RedirectToAction("BookingReport", "BookingReport");
                }
                if (objclsLogin.UserName == "Moradabad" && objclsLogin.Password == System.Configuration.ConfigurationManager.AppSettings["MoradabadPassword"])
                {
                    Session["StaffSchemeId"] = 4;
                    return RedirectToAction("BookingReport", "BookingReport");
                }
                if (objclsLogin.UserName == "Gonda" && objclsLogin.Password == System.Configuration.ConfigurationManager.AppSettings["GondaPassword"])
                {
                    Session["StaffSchemeId"] = 7;
                    return RedirectToAction("BookingReport", "BookingReport");
                }
                if (objclsLogin.UserName == "Budaun" && objclsLogin.Password == System.Configuration.ConfigurationManager.AppSettings["BudaunPassword"])
                {
                    Session["StaffSchemeId"] = 6;
                    return RedirectToAction("BookingReport", "BookingReport");
                }
                if (objclsLogin.UserName == "Jhansi" && objclsLogin.Password == System.Configuration.ConfigurationManager.AppSettings["JhansiPassword"])
                {
                    Session["StaffSchemeId"] = 8;
                    return RedirectToAction("BookingReport", "BookingReport");
                }
                if (objclsLogin.UserName == "Bijnor" && objclsLogin.Password == System.Configuration.ConfigurationManager.AppSettings["BijnorPassword"])
                {
                    Session["StaffSchemeId"] = 9;
                    return RedirectToAction("BookingReport", "BookingReport");
                }
                // Applicants are checked last: GetUIDPWD returns at least one row for a matching
                // pair, and row 0's ApplicantName is cached in session together with the posted
                // user name and ApplicantType.
                DataSet dsLogin = GenObject.GetUIDPWD(objclsLogin.UserName, objclsLogin.Password);
                if (dsLogin != null && dsLogin.Tables.Count > 0 && dsLogin.Tables[0].Rows.Count > 0)
                {
                    ViewBag.Msg = "Login successfully";
                    Session["UserName"] = objclsLogin.UserName;
                    Session["ApplicantType"] = objclsLogin.ApplicantType;
                    Session["ApplicantName"] = dsLogin.Tables[0].Rows[0]["ApplicantName"].ToString();
                    return RedirectToAction("TermsCondition", "Home");
                }
                else
                {
                    // Both branches clear ModelState, so the re-rendered form, which has no model,
                    // shows empty fields instead of the posted values.
                    if ((objclsLogin.UserName != "") && (objclsLogin.Password != ""))
                    {
                        ViewBag.Msg = "Please fill correct User id and Password !!!'";
                        ModelState.Clear();
                        return View();
                    }
                    else
                    {
                        ViewBag.Msg = "Please Fill Correct User id and Password";
                        ModelState.Clear();
                        return View();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public ActionResult VerifyOTP()
        {
            return View();
        }

        /// <summary>
        /// Completes registration. The OTP is looked up on its own, and the account fields come
        /// from the session values set by Login rather than from the form.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [ValidateInput(true)]
        [AllowAnonymous]
        public ActionResult VerifyOTP(clsSign objclsSign)
        {
            clsGeneral GenObject = new clsGeneral();
            clsLogin objclsLogin = new clsLogin();

            DataSet dsOtp = GenObject.GetOTPVerification(objclsSign.OTPNo);

            if (dsOtp != null && dsOtp.Tables.Count > 0 && dsOtp.Tables[0].Rows.Count > 0)
            {
                objclsLogin.UserIp = objclsLogin.GetIp();
                objclsLogin.OTPNo = objclsSign.OTPNo;
                objclsLogin.CreatedBy = Convert.ToString(Session["CreatedBy"]);
                objclsLogin.UserName = Convert.ToString(Session["UserName"]);
                objclsLogin.MobileNo = Convert.ToString(Session["MobileNo"]);
                objclsLogin.RoleId = "1";

                // The save result again signals refusal with a "msg" column. Otherwise row 0 holds
                // the new UserName and Password.
                DataSet ds1 = objclsLogin.SaveData1(1);
                if (ds1 != null && ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0 && ds1.Tables[0].Columns.Contains("msg"))
                {
                    ViewBag.Msg = "Otp does not match.";
                    return View();
                }
                else if (ds1 != null && ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0)
                {

                    // The credentials text is addressed to the returned UserName value, so that
                    // value serves as the phone number.
                    sendSMSToMember(ds1.Tables[0].Rows[0]["UserName"].ToString(), "Dear Applicant, You have successfully been registered on ALVEVIO.Kindly Note your user id and password User Name: " + ds1.Tables[0].Rows[0]["UserName"].ToString() + " Password:  " + ds1.Tables[0].Rows[0]["Password"].ToString() + " Do not disclose your login credentials to anyone.", "YOUR_CREDENTIALS_TEMPLATE_ID");
                    ViewBag.Msg = "Login Id and Paswword send successfully.";
                    ModelState.Clear();

                    return RedirectToAction("LoginDetail", "Login");
                }
            }

            else
            {
                ViewBag.Msg = "OTP is not correct.";
                ModelState.Clear();
                return View();
            }
            // Reached when SaveData1 returns null or no rows, in which case the page is
            // redisplayed without a message.
            return View();
        }

        [HttpGet]
        public ActionResult ForgetPassword()
        {
            return View();
        }

        /// <summary>
        /// Starts password recovery by issuing an OTP for an already registered mobile number.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [ValidateInput(true)]
        [AllowAnonymous]
        public ActionResult ForgetPassword(clsLogin objclsLogin)
        {
            try
            {

                // This check reads "msg" the opposite way from ValidateMobile: here it means the
                // number is not registered, while "OTPNo" again carries the OTP in row 0.
                DataSet ds = objclsLogin.ValidateMobileForgatePass(objclsLogin.MobileNo);

                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns.Contains("msg"))
                {
                    // TempData, unlike ViewBag, survives a redirect, so the alert script set in
                    // the OTP branch reaches VerifyOTPForgatePass.
                    TempData["msg"] = "<script>swal('Mobile number Not registerd !!!');</script>";
                    return View();
                }

                else if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns.Contains("OTPNo"))
                {
                    string OtpNo = ds.Tables[0].Rows[0]["OTPNo"].ToString();
                    Session["OTPNo"] = OtpNo;
                    Session["MobileNo"] = objclsLogin.MobileNo;
                    sendSMSToMember(objclsLogin.MobileNo, "Dear Applicant,  " + OtpNo + "  is the One Time Password (OTP) for your application request with ALVEVIO.\nPlease note that this OTP is valid for the next 15 minutes, only.\nOTPs are SECRET.DO NOT disclose it to anyone.", "YOUR_OTP_TEMPLATE_ID");

                    ViewBag.Msg = "OTP send successfully.";
                    TempData["msg"] = "<script>swal('OTP send successfully !!!');</script>";
                    ModelState.Clear();
                    return RedirectToAction("VerifyOTPForgatePass", "Login");
                }

            }

            catch (Exception ex)
            {
                throw ex;
            }
            // Reached when the result is null, has no rows, or has neither expected column.
            return View();
        }

        public ActionResult VerifyOTPForgatePass()
        {
            return View();
        }

        /// <summary>
        /// Second step of recovery: after a valid OTP, it texts the stored password to the verified
        /// number.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [ValidateInput(true)]
        [AllowAnonymous]
        public ActionResult VerifyOTPForgatePass(clsSign objclsSign)
        {
            clsGeneral GenObject = new clsGeneral();

            DataSet dsOtp = GenObject.GetOTPVerification(objclsSign.OTPNo);
            // Besides existing, the OTP row must belong to the number saved in session by
            // ForgetPassword. An expired session gives an empty string through Convert.ToString,
            // which fails the comparison unless the row's MobileNo is also empty.
            if (dsOtp != null && dsOtp.Tables.Count > 0 && dsOtp.Tables[0].Rows.Count > 0 && dsOtp.Tables[0].Rows[0]["MobileNo"].ToString() == Convert.ToString(Session["MobileNo"]))
            {
                string OTPNo = dsOtp.Tables[0].Rows[0]["OTPNo"].ToString();
                string MobileNo = dsOtp.Tables[0].Rows[0]["MobileNo"].ToString();
                Session["OTPNo"] = OTPNo;
                Session["MobileNo"] = MobileNo;
                // The password lookup is keyed on the verified number, and the text uses that
                // number as the user name and row 0's Password column as the password.
                DataSet ds1 = GenObject.GetPassword(MobileNo);
                if (ds1 != null && ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0)
                {
                    sendSMSToMember(Session["MobileNo"].ToString(), "Dear Applicant, You have successfully been registered on ALVEVIO.Kindly Note your user id and password User Name: " + Session["MobileNo"].ToString() + " Password:  " + ds1.Tables[0].Rows[0]["Password"] + " Do not disclose your login credentials to anyone.", "YOUR_CREDENTIALS_TEMPLATE_ID");

                    ViewBag.Msg = "Password has been send successfully";
                    ModelState.Clear();
                    return RedirectToAction("LoginDetail", "Login");
                }
                else
                {
                    // With no password row, the user is sent back to ForgetPassword, and the
                    // TempData alert survives the redirect to prompt for the number again.
                    TempData["msg"] = "<script>swal('Please fill correct Registered mobile no!!!');</script>";
                    ModelState.Clear();
                    return RedirectToAction("ForgetPassword", "Login");
                }
            }

            else
            {
                // A wrong OTP, or one issued for a different number, ends here and the OTP form is
                // shown again.
                ViewBag.Msg = "OTP is not correct.";
                ModelState.Clear();
                return View();
            }
        }
    }
    
}
