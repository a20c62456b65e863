using System.Web.Mvc;

namespace ValraVik.Controllers
{
    public class CallBackController : Controller
    {
        // The payment gateway returns the browser here with the order's result; the receipt shows it.
        [HttpPost]
        public ActionResult CallBack(FormCollection form)
        {
            ViewBag.OrderId = form["ORDERID"];
            ViewBag.Amount = form["TXNAMOUNT"];
            ViewBag.Status = form["STATUS"];
            ViewBag.Message = form["RESPMSG"];
            return View("~/Views/PaymentReciept/PaymentReciept.cshtml");
        }
    }
}
