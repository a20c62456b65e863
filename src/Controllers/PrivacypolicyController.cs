/*
 * Serves the privacy policy view with no model or extra data attached.
 */
using System.Web;
using System.Web.Mvc;

namespace ValraVik.Controllers
{
    public class PrivacypolicyController : Controller
    {
        // GET: Privacypolicy
        public ActionResult Privacypolicy()
        {
            return View();
        }
    }
}
