/*
 * Serves the scheme selection page for a logged-in applicant and the JSON endpoints behind its
 * cascading lists. The GET fills the district list from the database and puts a single
 * '---Select---' entry in each dependent list. The lookup actions then return schemes for a
 * district, categories for a scheme, BHK types for an enclave and floors for a BHK type. The POST
 * looks up a token amount for the chosen floor and stores it with all the selections in session.
 * It then moves on to applicant registration, or shows the page again with a message. Two further
 * endpoints return scheme and category image rows as JSON text.
 */
using BusinessLayer;
using EntityLayer;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using System.Data;

namespace ValraVik.Controllers
{
    public class HomeController : Controller
    {
        #region **************Home View***********
        public ActionResult Home()
        {

            // A missing or empty ApplicantName in session counts as not logged in and sends the
            // user to the login page.
            if (Session["ApplicantName"] == null || (string.IsNullOrEmpty(Session["ApplicantName"].ToString())))
            {
                return RedirectToAction("LoginDetail", "Login");
            }
            else
            {
                clsApplicantMaster objclsApplicantMaster = new clsApplicantMaster();
                FillDropDown(objclsApplicantMaster);
                return View(objclsApplicantMaster);
            }
        }
        /// <summary>
        /// Only the district list comes from the database. The other four lists each hold one
        /// placeholder with value 0, so after any redisplay the dependent values must be picked
        /// again through the lookup actions.
        /// </summary>
        private void FillDropDown(clsApplicantMaster objclsApplicantMaster)
        {
            clsGeneral obj = new clsGeneral();
            objclsApplicantMaster.DistrictIdList = obj.GetListFromDataTable(obj.GetDistrictNameByScheme().Tables[0], "DistrictName", "DistrictId");
            objclsApplicantMaster.SchemeIdList = new[] { new System.Web.Mvc.SelectListItem() { Value = "0", Text = "---Select---" } };
            objclsApplicantMaster.SchemeCategoryIdList = new[] { new System.Web.Mvc.SelectListItem() { Value = "0", Text = "---Select---" } };
            objclsApplicantMaster.BhkList = new[] { new System.Web.Mvc.SelectListItem() { Value = "0", Text = "---Select---" } };
            objclsApplicantMaster.FloorList = new[] { new System.Web.Mvc.SelectListItem() { Value = "0", Text = "---Select---" } };
        }

        public ActionResult GetDistrict(int DistrictId)
        {
            try
            {
                clsGeneral obj = new clsGeneral();
                // Each lookup action converts the first table into SelectListItems using the named
                // display and id columns and returns them as JSON, which GET requests are allowed
                // to receive. A DataSet with no tables makes Tables[0] throw, and the catch
                // rethrows the exception.
                IEnumerable<SelectListItem> data = obj.GetListFromDataTable(obj.GetSchemeByDistrict(DistrictId).Tables[0], "SchemeName", "SchemeId");
                return Json(data, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public ActionResult GetCategory(int SchemeId)
        {
            try
            {
                clsGeneral obj = new clsGeneral();
                IEnumerable<SelectListItem> data = obj.GetListFromDataTable(obj.GetSchemeCategory(SchemeId).Tables[0], "Categoryname", "Categoryid");
                return Json(data, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public ActionResult GetBHkList(int EnclaveId)
        {
            try
            {
                clsGeneral obj = new clsGeneral();
                // The BHK list is keyed by the enclave id the caller passes, not by the scheme or
                // category id.
                IEnumerable<SelectListItem> data = obj.GetListFromDataTable(obj.BhkTypeByEnclave(EnclaveId).Tables[0], "BHKName", "BhkTypeId");
                return Json(data, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public ActionResult GetFloorList(int BhkTypeID)
        {
            try
            {
                clsGeneral obj = new clsGeneral();
                IEnumerable<SelectListItem> data = obj.GetListFromDataTable(obj.FloorNoByBhkType(BhkTypeID).Tables[0], "FloorNo", "FloorMasterId");
                return Json(data, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
        #region ******************Home***********
        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        [ValidateInput(true)]
        public ActionResult Home(clsApplicantMaster objclsApplicantMaster)
        {
            try
            {
                clsGeneral obj = new clsGeneral();
                // The token amount depends only on the floor selection, converted to an int; the
                // scheme, category and BHK choices play no part in the lookup.
                DataSet dss = obj.GetTokenAmt(Convert.ToInt32(objclsApplicantMaster.Floor));
                if (dss != null)
                {
                    if (dss.Tables.Count > 0)
                    {
                        if (dss.Tables[0].Rows.Count > 0)
                        {
                            // Only the first row is read. The amount is stored as text, and the
                            // four selections are stored beside it for the registration step that
                            // follows the redirect.
                            Session["TokenAmount"] = dss.Tables[0].Rows[0]["TokenAmount"].ToString();
                            Session["SchemeId"] = objclsApplicantMaster.SchemeId;
                            Session["SchemeCategory"] = objclsApplicantMaster.SchemeCategoryId;
                            Session["BHK"] = objclsApplicantMaster.BHK;
                            Session["Floor"] = objclsApplicantMaster.Floor;
                            FillDropDown(objclsApplicantMaster);
                            return RedirectToAction("ApplicantRegister", "ApplicantRegister");
                        }
                    }
                }
                // When no token amount is found, the selections are still saved. The page comes
                // back with the district list refilled and the dependent lists reset to their
                // placeholder.
                Session["SchemeId"] = objclsApplicantMaster.SchemeId;
                Session["SchemeCategory"] = objclsApplicantMaster.SchemeCategoryId;
                Session["BHK"] = objclsApplicantMaster.BHK;
                Session["Floor"] = objclsApplicantMaster.Floor;
                FillDropDown(objclsApplicantMaster);
                ViewBag.Msg = "Token Amount Not available";

                return View(objclsApplicantMaster);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region ***************get Image***************

        public ActionResult GetSchemePath(int SchemeId)
        {
            try
            {
                clsGeneral obj = new clsGeneral();
                DataSet ds = obj.GetSchemeImagePath(SchemeId);
                if (ds != null)
                {
                  
                    if (ds.Tables.Count > 0)
                    {
                       
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            // Json.NET serializes the rows to a string, and Json then encodes that
                            // string, so the client receives a JSON string whose content is itself
                            // JSON and must parse it twice. The empty case returns "[]" in the
                            // same form.
                            return Json(JsonConvert.SerializeObject(ds.Tables[0]), JsonRequestBehavior.AllowGet);
                        }
                    }
                }
                return Json("[]", JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                // Errors are not thrown here; the exception message comes back in the same string
                // form as the data, so the client must tell the two apart by content.
                return Json(ex.Message, JsonRequestBehavior.AllowGet);
            }
        }


        public ActionResult GetSchemeCategoryPath(int Categoryid)
        {
            try
            {
                clsGeneral obj = new clsGeneral();
                DataSet ds = obj.GetSchemeCategoryImagePath(Categoryid);
                if (ds != null)
                {

                    if (ds.Tables.Count > 0)
                    {

                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            // This has the same response shape as GetSchemePath: serialized rows
                            // as a JSON string, "[]" when there are none, or the error message.
                            return Json(JsonConvert.SerializeObject(ds.Tables[0]), JsonRequestBehavior.AllowGet);
                        }
                    }
                }
                return Json("[]", JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(ex.Message, JsonRequestBehavior.AllowGet);
            }
        }

        #endregion


        #region  *****************Terms and Condition**********

        /// <summary>
        /// Both TermsCondition actions only render the terms view; the POST does nothing with the
        /// posted model.
        /// </summary>
        public ActionResult TermsCondition()
        {
            try
            {
                return View();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        [ValidateInput(true)]
        public ActionResult TermsCondition(clsApplicantMaster obj)
        {
            try
            {

                return View();

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        #endregion
    }
}
