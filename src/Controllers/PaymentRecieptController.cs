/*
 * Serves the payment receipt view with no model or extra data attached.
 */
using System.Web;
using System.Web.Mvc;

namespace ValraVik.Controllers
{
    public class PaymentRecieptController : Controller
    {
        // GET: PaymentReciept
        public ActionResult PaymentReciept()
        {
            return View();
        }
    }
}
