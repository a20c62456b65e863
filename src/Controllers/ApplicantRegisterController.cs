/*
 * Serves the applicant registration form and its helper lookups. The GET action copies scheme and
 * applicant details from session into ViewBag and fills the dropdown lists. The POST action saves
 * the form through clsApplicantMaster, then stores accepted uploads under ~/FileUpload/, naming
 * each file with the key the save returns. The other actions return JSON for district lists, IFSC
 * and PIN code lookups, allottee data and registration amounts. Session keys set elsewhere must
 * already exist, because they are read with ToString and no null check.
 */
using BusinessLayer;
using EntityLayer;
using System;
using System.Data;
using System.Web;
using System.Web.Mvc;

namespace ValraVik.Controllers
{
    public class ApplicantRegisterController : Controller
    {
        public ActionResult ApplicantRegister()
        {
            clsApplicantMaster objclsApplicantMaster = new clsApplicantMaster();
            // Both a missing and an empty ApplicantName count as not logged in. The null test
            // comes first, so ToString is never called on a null value.
            if (Session["ApplicantName"] == null || string.IsNullOrEmpty(Session["ApplicantName"].ToString()))
            {
                return RedirectToAction("LoginDetail", "Login");
            }
           
            else
            {
                
                    // These session keys are read only after ApplicantName has passed. Any of them
                    // being missing throws here, and SchemeId must parse as an int.
                    ViewBag.TokenAmt = Session["TokenAmount"].ToString();
                    ViewBag.ApplicantType = Session["ApplicantType"].ToString();
                    ViewBag.ApplicantName = Session["ApplicantName"].ToString();
                    ViewBag.MobileNo = Session["UserName"].ToString();
                    ViewBag.SchemeId = Convert.ToInt32(Session["SchemeId"].ToString());
                    ViewBag.CategoryId = Session["SchemeCategory"].ToString();
                
                FillDropDown(objclsApplicantMaster);
                return View(objclsApplicantMaster);
            }

        }
        /// <summary>
        /// Each lookup list is built from the first table of the dataset clsGeneral returns, given
        /// the name column and the id column. Districts depend on the chosen state, so they start
        /// with one "---Select---" entry of value "0" and are loaded later through GetDistrict.
        /// </summary>
        private void FillDropDown(clsApplicantMaster objclsApplicantMaster)
        {
            clsGeneral objclsGeneral = new clsGeneral();
            objclsApplicantMaster.StateIdList = objclsGeneral.GetListFromDataTable(objclsGeneral.GetState().Tables[0], "StateName", "StateId");
            objclsApplicantMaster.ReservationIdList = objclsGeneral.GetListFromDataTable(objclsGeneral.GetReservation().Tables[0], "Reservationname", "Reservationid");
            objclsApplicantMaster.HorizontalCategoryIdList = objclsGeneral.GetListFromDataTable(objclsGeneral.GetHorizontalCategory().Tables[0], "HCategoryName", "HCategoryId");
            objclsApplicantMaster.NomineeRelationIdList = objclsGeneral.GetListFromDataTable(objclsGeneral.GetRelation().Tables[0], "RelationName", "RelationId");
            objclsApplicantMaster.DistrictIdList = new SelectListItem[] { new SelectListItem{ Value="0", Text="---Select---"}};
        }

        /// <summary>
        /// Returns the districts of StateId in the same list shape FillDropDown uses. GET is
        /// allowed, so a plain query string can call it.
        /// </summary>
        public ActionResult GetDistrict(int StateId)
        {
            try
            {
                clsGeneral objclsGeneral = new clsGeneral();
                var src = objclsGeneral.GetListFromDataTable(objclsGeneral.GetDistrict(StateId).Tables[0], "DistrictName", "DistrictId");
                return Json(src, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Each file parameter binds by its form field name, and a field with no file arrives as
        /// null. The anti-forgery token must be posted with the form.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [ValidateInput(true)]
        [AllowAnonymous]
        public ActionResult ApplicantRegister(clsApplicantMaster objclsApplicantMaster, HttpPostedFileBase PhotoPath, HttpPostedFileBase PanCardPath, HttpPostedFileBase ReservationCertificate, HttpPostedFileBase Cancelledcheque, HttpPostedFileBase IncomeCertificate, HttpPostedFileBase FreedomFighterCertificate, HttpPostedFileBase CastCertificate, HttpPostedFileBase NomineeCertificate, HttpPostedFileBase Horizontalcertificate)
        {
            try
            {
                string FileName = "";
                // An extension stays empty when its file is absent, so it fails every extension
                // test below and that file is not written.
                string PhotoExt = "", PanExt = "", ReservationExt = "", FreedomExt = "", HorizontalExt = "";
                clsGeneral objclsGeneral = new clsGeneral();

                if (PhotoPath != null)
                {
                    if (PhotoPath.FileName != null)
                    {
                        // Upper-casing lets ".jpg" and ".JPG" match the same test; for example,
                        // "scan.Pdf" gives ".PDF". GetFileName strips any client path, so the
                        // model keeps only the bare name.
                        PhotoExt = System.IO.Path.GetExtension(PhotoPath.FileName).ToUpper();
                        objclsApplicantMaster.PhotoPath = System.IO.Path.GetFileName(PhotoPath.FileName);
                    }
                }
                if (PanCardPath != null)
                {
                    if (PanCardPath.FileName != null)
                    {
                        PanExt = System.IO.Path.GetExtension(PanCardPath.FileName).ToUpper();
                        objclsApplicantMaster.PanCardPath = System.IO.Path.GetFileName(PanCardPath.FileName);
                    }
                }
                if (ReservationCertificate != null)
                {
                    if (ReservationCertificate.FileName != null)
                    {
                        ReservationExt = System.IO.Path.GetExtension(ReservationCertificate.FileName).ToUpper();
                        objclsApplicantMaster.ReservationCertificate = System.IO.Path.GetFileName(ReservationCertificate.FileName);
                    }
                }
                if (FreedomFighterCertificate != null)
                {
                    if (FreedomFighterCertificate.FileName != null)
                    {
                        FreedomExt = System.IO.Path.GetExtension(FreedomFighterCertificate.FileName).ToUpper();
                        objclsApplicantMaster.FreedomFighterCertificate = System.IO.Path.GetFileName(FreedomFighterCertificate.FileName);
                    }
                }
                if (Horizontalcertificate != null)
                {
                    if (Horizontalcertificate.FileName != null)
                    {
                        HorizontalExt = System.IO.Path.GetExtension(Horizontalcertificate.FileName).ToUpper();
                        objclsApplicantMaster.Horizontalcertificate = System.IO.Path.GetFileName(Horizontalcertificate.FileName);
                    }
                }

                // These values come from the server and the session and overwrite whatever the
                // form posted for the same fields.
                objclsApplicantMaster.UserIp = objclsApplicantMaster.GetIp();
                objclsApplicantMaster.CreatedBy = Session["UserName"].ToString();
                objclsApplicantMaster.SchemeId = Convert.ToInt32(Session["SchemeId"].ToString());
                objclsApplicantMaster.SchemeCategoryId = Session["SchemeCategory"].ToString();
                // The posted mobile number and registration amount are kept in session for later
                // requests.
                Session["MobileNo"] = objclsApplicantMaster.MobileNo;
                Session["RegAmt"] = objclsApplicantMaster.RegistrationAmt;
                objclsApplicantMaster.ApplicantType = Session["ApplicantType"].ToString();
                objclsApplicantMaster.BHK = Session["BHK"].ToString();
                objclsApplicantMaster.Floor = Session["Floor"].ToString();
                // The returned key is both the success test and the prefix of every saved file
                // name.
                var key = objclsApplicantMaster.SaveApplicantMaster(1);

                if (key.ToString() != "")
                {
                    // All flags are true, so each save below depends only on its extension test.
                    bool IsDirectory = true;
                    bool IsPanDirectory = true;
                    bool IsResDirectory = true;
                    bool IsFreedomDirectory = true;
                    bool IsHorizontalDirectory = true;

                    // Photos are accepted as JPG, JPEG or PNG only.
                    if (IsDirectory == true && (PhotoExt == ".JPG" || PhotoExt == ".JPEG" || PhotoExt == ".PNG"))
                    {
                        // A suffix after the key tells the documents of one applicant apart: _Ph
                        // photo, _P PAN, _R reservation, _F freedom fighter, _H horizontal. For
                        // example, key 105 and "me.png" give "105_Phme.png".
                        FileName = key.ToString() + "_Ph" + System.IO.Path.GetFileName(PhotoPath.FileName);
                        // Server.MapPath turns the app-relative folder into a physical path before
                        // Path.Combine adds the file name.
                        var phypath = System.IO.Path.Combine(Server.MapPath("~/FileUpload/"), FileName);
                        PhotoPath.SaveAs(phypath);
                    }

                    // The PAN card accepts PDF as well as the three image types.
                    if (IsPanDirectory == true && (PanExt == ".PDF" || PanExt == ".JPG" || PanExt == ".JPEG" || PanExt == ".PNG"))
                    {
                        FileName = key.ToString() + "_P" + System.IO.Path.GetFileName(PanCardPath.FileName);
                        var phypath = System.IO.Path.Combine(Server.MapPath("~/FileUpload/"), FileName);
                        PanCardPath.SaveAs(phypath);
                    }

                    // The certificates are accepted as PDF only.
                    if (ReservationExt == ".PDF")
                    {
                        if (IsResDirectory == true)
                        {
                            FileName = key.ToString() + "_R" + System.IO.Path.GetFileName(ReservationCertificate.FileName);
                            var phypath = System.IO.Path.Combine(Server.MapPath("~/FileUpload/"), FileName);
                            ReservationCertificate.SaveAs(phypath);
                        }
                    }
                    //FreedomFighterCertificate
                    if (FreedomExt == ".PDF")
                    {
                        if (IsFreedomDirectory == true)
                        {
                            FileName = key.ToString() + "_F" + System.IO.Path.GetFileName(FreedomFighterCertificate.FileName);
                            var phypath = System.IO.Path.Combine(Server.MapPath("~/FileUpload/"), FileName);
                            FreedomFighterCertificate.SaveAs(phypath);
                        }
                    }
                    //HorizontalCertificate
                    if (HorizontalExt == ".PDF")
                    {
                        if (IsHorizontalDirectory == true)
                        {
                            FileName = key.ToString() + "_H" + System.IO.Path.GetFileName(Horizontalcertificate.FileName);
                            var phypath = System.IO.Path.Combine(Server.MapPath("~/FileUpload/"), FileName);
                            Horizontalcertificate.SaveAs(phypath);
                        }
                    }

                    ViewBag.Msg = "Record save successfully";
                    ModelState.Clear();
                    FillDropDown(objclsApplicantMaster);
                    // On success the browser goes to the PriviewDetail action of the PriviewDetail
                    // controller.
                    return RedirectToAction("PriviewDetail", "PriviewDetail");
                }
                else
                {
                    ViewBag.Msg = "Record not save .";
                    // Calls the GET action within the same request, so ViewBag.Msg is kept. It
                    // reruns the session check and renders a new, empty model, not the posted
                    // values.
                    return ApplicantRegister();
                }
            }
            catch (Exception ex)
            {
                // Any failure returns the exception message as plain content instead of a view.
                return Content(ex.Message);
            }
        }

        /// <summary>
        /// Appends IfscCode directly to the IfscUrl app setting and downloads the response. The
        /// body is wrapped by Json as a single string, which the client must parse again.
        /// </summary>
        public ActionResult SearchIfsc(string IfscCode)
        {
            try
            {
                // ServicePointManager settings are process-wide, so later outgoing connections in
                // the app also use only TLS 1.2.
                System.Net.ServicePointManager.Expect100Continue = true;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                System.Net.WebClient wc = new System.Net.WebClient();
                string Output = wc.DownloadString(System.Configuration.ConfigurationManager.AppSettings["IfscUrl"] + IfscCode);
                return Json(Output, JsonRequestBehavior.AllowGet);
             
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }
        /// <summary>
        /// Works like SearchIfsc, using the PinCodeUrl setting and the given PinCode.
        /// </summary>
        public ActionResult SearchPinCode(string PinCode)
        {
            try
            {
                System.Net.ServicePointManager.Expect100Continue = true;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                System.Net.WebClient wc = new System.Net.WebClient();
                string Output = wc.DownloadString(System.Configuration.ConfigurationManager.AppSettings["PinCodeUrl"] + PinCode);
                return Json(Output, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }
        /// <summary>
        /// Replies "2" when the allottee's type differs from the session's ApplicantType and "3"
        /// when no row is found. Otherwise it sends the table serialized as a JSON string, and on
        /// an exception it sends the message.
        /// </summary>
        [HttpPost]
        public ActionResult GetAlloteeDetail(string MobileNo)
        {
            try
            {
                clsGeneral objclsGeneral = new clsGeneral();
                DataSet src = objclsGeneral.GetAlloteeData(MobileNo);
                string value;
                value = Newtonsoft.Json.JsonConvert.SerializeObject(src.Tables[0]);
                if (src != null && src.Tables.Count>0 && src.Tables[0].Rows.Count > 0)
                {
                    // Only the first row's ApplicantType is compared.
                    if (Session["ApplicantType"].ToString() != src.Tables[0].Rows[0]["ApplicantType"].ToString())
                        return Json("2", JsonRequestBehavior.AllowGet);
                    else
                        return Json(value, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    return Json("3", JsonRequestBehavior.AllowGet);
                }

            }
            catch (Exception ex)
            {
                return Json(ex.Message, JsonRequestBehavior.AllowGet);
            }
        }
        /// <summary>
        /// Looks up the registration amount by scheme and category from session plus ReservationId.
        /// Here SchemeCategory must parse as an int, although the POST stores it as a string.
        /// </summary>
        [HttpPost]
        public ActionResult GetResevationAmountDetail(int ReservationId)
        {
            try
            {
                clsGeneral objclsGeneral = new clsGeneral();
                DataSet src = objclsGeneral.GetRegAmt(Convert.ToInt32(Session["SchemeId"].ToString()), Convert.ToInt32(Session["SchemeCategory"].ToString()), ReservationId);
                string value;
                value = Newtonsoft.Json.JsonConvert.SerializeObject(src.Tables[0]);
                return Json(value, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(ex.Message, JsonRequestBehavior.AllowGet);
            }
        }

        [HttpPost]
        public ActionResult SaveStep1(clsApplicantMaster objclsApplicantMaster, HttpPostedFileBase ReservationCertificate)
        {
            try
            {
                return View();
            }
            catch (Exception ex)
            {
                return Content(ex.Message);
            }
        }

        public ActionResult GoToView()
        {
            
            return View();
        }
    }
}
