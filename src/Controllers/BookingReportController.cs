/*
 * Serves the staff booking report. The GET action only shows the page. The POST action and
 * ViewDocument query clsGeneral with the scheme in Session["StaffSchemeId"], which must hold an
 * integer. Both return the first result table serialized as a JSON string.
 */
using BusinessLayer;
using EntityLayer;
using Newtonsoft.Json;
using System;
using System.Web;
using System.Web.Mvc;

namespace ValraVik.Controllers
{
    public class BookingReportController : Controller
    {
        // GET: BookingReport
        public ActionResult BookingReport()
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
        public ActionResult BookingReport(string Fromdate, string Todate)
        {
            try
            {
                clsGeneral objclsGeneral = new clsGeneral();

                // The dates are passed on as the strings received, without parsing.
                var value = objclsGeneral.GetDataForBookingReport(Fromdate, Todate, Convert.ToInt32(Session["StaffSchemeId"].ToString()));

                // Serializing first and then calling Json sends one JSON string, which the client
                // parses a second time.
                return Json(JsonConvert.SerializeObject(value.Tables[0]), JsonRequestBehavior.AllowGet); 
            }
            catch (Exception ex)

            {
                throw ex;
            }
        }



        public ActionResult ViewDocument(int ApplicantId)
        {

            try
            {
                clsGeneral objclsGeneral = new clsGeneral();

                // Limits the document lookup to the staff member's scheme as well as the
                // applicant.
                var value = objclsGeneral.GetDataForBookingDoc(ApplicantId, Convert.ToInt32(Session["StaffSchemeId"].ToString()));

                return Json(JsonConvert.SerializeObject(value.Tables[0]), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)

            {
                throw ex;
            }

        }


    }
}
