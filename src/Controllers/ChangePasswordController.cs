/*
 * Changes a user's password in two requests linked by session state. The first POST checks the old
 * user name and password and that the new password matches its repeat. It then asks
 * ValidateMobileForgatePass for an OTP, texts the OTP to the posted mobile number and redirects.
 * The second POST accepts the OTP only if it matches both the session copy and a database row for
 * the same mobile number, and then saves the stored new password. The session keys ConfirmPass,
 * OTPNo and MobileNo carry state between the steps, so verification fails unless the first step
 * ran in the same session.
 */
using BusinessLayer;
using EntityLayer;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data;
using System.IO;
using System.Net;
using System.Security.Policy;

namespace ValraVik.Controllers
{
    public class ChangePasswordController : Controller
    {
        #region ************ChangePassword***********


        public ActionResult ChangePassword()
        {

            return View();
        }
        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        [ValidateInput(true)]
        public ActionResult ChangePassword(clsLogin objclsLogin)
        {
            try
            {
                clsGeneral obj = new clsGeneral();
                // The old password is checked by looking up the posted name and password together;
                // an empty or missing first table means the pair was not found.
                DataSet ds = obj.GetUserDetail(objclsLogin.UserName, objclsLogin.Password);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    string ConfirmPassword = objclsLogin.RepeatPassword;
                    // VerifyOTPChangePass later reads this value as the password to save, so the
                    // session carries it across the OTP step.
                    Session["ConfirmPass"] = ConfirmPassword;
                    string PassUserName = ds.Tables[0].Rows[0]["UserName"].ToString();
                    // Both comparisons are exact and case-sensitive: 'abc1' and 'abc1' pass, but
                    // 'abc1' and 'Abc1' go to the mismatch message.
                    if (objclsLogin.UserName == PassUserName && objclsLogin.NewPassword == ConfirmPassword)
                    {
                        DataSet ds1 = objclsLogin.ValidateMobileForgatePass(objclsLogin.UserName);
                        // The columns of the result decide the case: a msg column means no
                        // registered mobile, and an OTPNo column means an OTP was issued. If
                        // neither column is present, no branch runs and the view is shown again
                        // with no message.
                        if ((ds1 != null && ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0) && ds1.Tables[0].Columns.Contains("msg"))
                        {
                            TempData["msg"] = "<script>swal('Mobile number Not registerd !!!');</script>";
                            return View();
                        }
                        else if ((ds1 != null && ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0) && ds1.Tables[0].Columns.Contains("OTPNo"))
                        {
                            string OTP = ds1.Tables[0].Rows[0]["OTPNo"].ToString();
                            // The OTP and the mobile number, taken from the posted model, are what
                            // the verify step compares the entered code and the database row
                            // against.
                            Session["OTPNo"] = OTP;
                            Session["MobileNo"] = objclsLogin.MobileNo;
                            // If sending throws, the catch below rethrows, the redirect never
                            // happens, and the OTP stays in session.
                            sendSMSToMember(objclsLogin.MobileNo, "Dear Applicant,  " + OTP + "  is the One Time Password (OTP) for your application request with ALVEVIO.\nPlease note that this OTP is valid for the next 15 minutes, only.\nOTPs are SECRET.DO NOT disclose it to anyone.", "YOUR_DLT_TEMPLATE_ID");
                            ViewBag.Msg = "OTP send successfully.";
                            TempData["msg"] = "<script>swal('OTP send successfully !!!');</script>";
                            ModelState.Clear();
                            return RedirectToAction("VerifyOTPChangePass", "ChangePassword");
                        }
                    }
                    else
                    {

                        ViewBag.Msg = "New Password and Confirm Password are not Same";
                        // Clearing ModelState makes the redisplayed form render empty instead of
                        // echoing the posted passwords.
                        ModelState.Clear();
                    }
                }
                else
                {
                    ViewBag.Msg = "Old Password not Correct.";
                    ModelState.Clear();
                }
                return View();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public void sendSMSToMember(string mobile, string message, String templateId)
        {
            // The mobile number and message are URL-encoded so that the spaces and newlines in the
            // text survive, while templateId is appended as given; the base address comes from the
            // SmsUrl app setting.
            string url = System.Configuration.ConfigurationManager.AppSettings["SmsUrl"] + "/pushsms.php?username=YOUR_SMS_USERNAME&api_password=YOUR_SMS_API_PASSWORD&sender=eALVEVIO&to=" + HttpUtility.UrlEncode(mobile) + "&message=" + HttpUtility.UrlEncode(message) + "&priority=11&e_id=YOUR_DLT_ENTITY_ID&t_id=" + templateId + "";
            HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(url);
            // GetResponse throws a WebException on a failed connection or an error status, and the
            // exception reaches the calling action.
            HttpWebResponse httpRes = (HttpWebResponse)httpReq.GetResponse();
            using (StreamReader sr = new StreamReader(httpRes.GetResponseStream()))
            {
                sr.ReadToEnd();
            }
        }

        public ActionResult VerifyOTPChangePass()
        {
            return View();
        }

        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        [ValidateInput(true)]
        public ActionResult VerifyOTPChangePass(clsSign objclsSign)
        {

            clsGeneral obj = new clsGeneral();
            clsLogin objLogin = new clsLogin();
            // The 'as string' cast yields null for a missing key instead of throwing, so a skipped
            // first step is caught by the check below.
            string IssuedOTP = Session["OTPNo"] as string;
            string IssuedMobileNo = Session["MobileNo"] as string;
            // The entered OTP must equal the session copy ordinally, so '01234' and '1234' differ.
            // Any missing session value also fails here, before the database is queried.
            if (string.IsNullOrEmpty(IssuedOTP) || string.IsNullOrEmpty(IssuedMobileNo) || Session["ConfirmPass"] == null
                || !string.Equals(IssuedOTP, objclsSign.OTPNo, StringComparison.Ordinal))
            {
                ViewBag.Msg = "OTP is not correct.";
                ModelState.Clear();
                return View();
            }
            // The row found for the OTP must also carry the same OTP and mobile number as the
            // session, so an OTP issued to another number is rejected.
            DataSet ds = obj.GetOTPVerification(objclsSign.OTPNo);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0
                && string.Equals(ds.Tables[0].Rows[0]["OTPNo"].ToString(), IssuedOTP, StringComparison.Ordinal)
                && string.Equals(ds.Tables[0].Rows[0]["MobileNo"].ToString(), IssuedMobileNo, StringComparison.Ordinal))
            {
                string MobileNo = ds.Tables[0].Rows[0]["MobileNo"].ToString();
                // Removing the OTP makes it single-use: a repeated post finds no session OTP and
                // fails at the first check.
                Session.Remove("OTPNo");
                Session["MobileNo"] = MobileNo;
                DataSet ds1 = obj.GetPassword(MobileNo);
                if (ds1 != null && ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0)
                {

                    // The mobile number is passed as the user name, and the password saved in the
                    // first step is the new one; a positive affected-row count counts as success.
                    objLogin.UserName = Session["MobileNo"].ToString();
                    objLogin.NewPassword = Session["ConfirmPass"].ToString();
                    int RowAffected = objLogin.SaveData(2);
                    if (RowAffected > 0)
                    {
                        ViewBag.Msg = "Password Change Successfully.";
                        ModelState.Clear();
                    }
                    else
                    {
                        ViewBag.Msg = "Password not change.";
                        ModelState.Clear();
                        return View();
                    }
                    return RedirectToAction("LoginDetail", "Login");

                }
                else
                {
                    // TempData survives the redirect, so the forgot-password page can show this
                    // script message.
                    TempData["msg"] = "<script>swal('Please fill correct Registered mobile no!!!');</script>";
                    ModelState.Clear();
                    return RedirectToAction("ForgetPassword", "Login");
                }
            }
            else
            {
                ViewBag.Msg = "OTP is not correct.";
                ModelState.Clear();
            }

            return View();
        }


        #endregion
    }
}
