/*
 * Starts an online payment for the logged-in applicant. PaymentPage sends visitors with no
 * applicant name in session to login and sends all others to Payment. Payment loads the
 * applicant's data into a Constants model and calls getTransactionTokenNew before rendering the
 * view. getTransactionTokenNew sums three session amounts, fills an APITrans request with the
 * amount, order id and preview details, and signs the serialized body. It then POSTs the body and
 * signature to the initiateTransaction endpoint. The returned txnToken, order id, amount and mid
 * reach the view only through ViewBag, because Payment discards the returned string.
 */
using BusinessLayer;
using EntityLayer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Paytm;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Net;
using System.Web;
using System.Web.Mvc;

namespace ValraVik.Controllers
{
    public class PaymentPageController : Controller
    {
        /// <summary>
        /// Replaced with a fresh instance on each getTransactionTokenNew call, so no request data
        /// carries over between calls.
        /// </summary>
        APITrans apirequest = new APITrans();
        /// <summary>
        /// Overwritten with the deserialized gateway reply; the token itself is read separately
        /// from the raw JSON below.
        /// </summary>
        APIResponse apiresponse = new APIResponse();
        String key = "";
        string TransUrl = "";

        public class vanInfo
        {
            public string merchantPrefix { get; set; }
            public string purpose { get; set; }
        }

        public class txnAmountObject
        {
            public string value { get; set; }
            public string currency = "INR";
        }

        public class userInfoObject
        {
            public string custId = "CUST001";
        }
 
        public ActionResult PaymentPage()
        {
            // Convert.ToString turns a missing session value into an empty string, so a missing
            // name and an empty name both go to login.
            if (Convert.ToString(Session["ApplicantName"]) == "")
            {
                return RedirectToAction("LoginDetail", "Login");
            }
            else
            {
                return RedirectToAction("Payment", "PaymentPage");
            }
        }

        public ActionResult Payment()
        {
            Constants constants = new Constants();
            // The preview sets this session value; without it this throws.
            int ApplicantId = Convert.ToInt32(Session["ApplicantId"].ToString());
            constants.GetData(Convert.ToString(ApplicantId));
            // Its return value is dropped; the view reads the token and amounts from ViewBag
            // entries set inside this call.
            getTransactionTokenNew();
            return View(constants);
        }

        /// <summary>
        /// Field initializers run when the object is built, so mid, Oid, websiteName and the
        /// siteurl app setting are read at that moment; the callback points to CallBack/CallBack
        /// under siteurl.
        /// </summary>
        public class APIBody
        {
            public string requestType = "Payment";
            public string mid = Constants.mid;
            public string orderId = Constants.Oid; // enter unique order id
            public string websiteName = Constants.websiteName; // Enter the website name
            public Dictionary<string, string> extendInfo = new Dictionary<string, string>();
            public Dictionary<string, string> resultInfo = new Dictionary<string, string>();
            public txnAmountObject txnAmount = new txnAmountObject();  //(Transaction Amount value/Currency)
            public vanInfo vanInfo = new vanInfo(); //(Only for VAN based requests)
            public userInfoObject userInfo = new userInfoObject(); //(Customer Unique ID)
            public string callbackUrl = ConfigurationManager.AppSettings["siteurl"] + "/CallBack/CallBack";
        }

        public class APIHead
        {
            public string signature = "";
        }

        public class APIResponse
        {
            public APIHead head { get; set; }
            public APIBody body { get; set; }
        }
        /// <summary>
        /// Same shape as APIResponse; serialized whole as the outgoing request, with head carrying
        /// the signature computed over body.
        /// </summary>
        public class APITrans
        {
            public APIHead head { get; set; }
            public APIBody body { get; set; }
        }

        public string getTransactionTokenNew()
        {
            
            clsGeneral obj = new clsGeneral();
            // The code below reads row 0 of table 0, so an empty result for this mobile number
            // throws here, before the try block.
            DataSet ds = obj.GetPriviewDetail(Session["MobileNo"].ToString());
            string TokenId = "";
            Constants order = new Constants();
            apirequest = new APITrans();
            apirequest.body = new APIBody();
            apirequest.head = new APIHead();
            key = Constants.key;

            // The charged total is the sum of three session integers, e.g. 1000 + 500 + 90 gives
            // 1590; a missing key throws here, outside the try.
            var amt = Convert.ToInt32(Session["RegAmt"].ToString()) + Convert.ToInt32(Session["RegistrationAmount"].ToString()) + Convert.ToInt32(Session["GstAmount"].ToString());
            ViewBag.RegAmt = amt.ToString();
            apirequest.body.txnAmount.value = amt.ToString();
            // Re-read from Constants.Oid at this point, after the body object was built.
            apirequest.body.orderId = Constants.Oid; // enter unique order id

            // Both extendInfo values are single-quoted, JSON-like strings built by concatenating
            // fields from the preview row.
            apirequest.body.extendInfo.Add("udf1", "{'AlloteeName':'" + ds.Tables[0].Rows[0]["ApplicantName"].ToString() + "','Gender':'" + ds.Tables[0].Rows[0]["Gender"].ToString() + "','FatherName':'" + ds.Tables[0].Rows[0]["FatherName"].ToString() + "','MobileNo':'" + ds.Tables[0].Rows[0]["MobileNo"].ToString() + "'}");
            apirequest.body.extendInfo.Add("mercUnqRef", "{'DateOfBirth':'" + ds.Tables[0].Rows[0]["DateOfBirth"].ToString() + "','ApplicantAddress':'" + ds.Tables[0].Rows[0]["ApplicantAddress"].ToString() + "','ApplicantId':'" + ds.Tables[0].Rows[0]["ApplicantId"].ToString() + "','SchemeName':'" + ds.Tables[0].Rows[0]["SchemeName"].ToString() + "','Categoryname':'" + ds.Tables[0].Rows[0]["Categoryname"].ToString() + "'}");

            apirequest.body.vanInfo.merchantPrefix = "AMCP";
            apirequest.body.vanInfo.purpose = "Testing";

            try
            {
                // Only the body is signed, so the body must not change after this text is produced
                // or the signature will no longer match it.
                string reqParamString = JsonConvert.SerializeObject(apirequest.body); // contains body parameters in string format
                //***********************Generate signature***********************
                string signature = Checksum.generateSignature(reqParamString, key);
                apirequest.head.signature = signature;

                //*************Create full request (body and signature) and convert to JSON*******************
                string postData = JsonConvert.SerializeObject(apirequest); //contains the full request

                TransUrl = Constants.TransUrl;

                ServicePointManager.Expect100Continue = true;
                // Sets TLS 1.2 for outgoing connections process-wide, before the request is
                // created.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // mid and orderId travel both in the query string and inside the signed body.
                HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(TransUrl + "theia/api/v1/initiateTransaction?mid=" + apirequest.body.mid + "&orderId=" + apirequest.body.orderId);
                webRequest.Method = "POST";
                webRequest.ContentType = "application/json";
                // ContentLength counts the UTF-8 bytes that the writer sends, so applicant details
                // that are not plain ASCII are sent whole.
                webRequest.ContentLength = System.Text.Encoding.UTF8.GetByteCount(postData);
                //POST the data.
                using (var requestWriter = new System.IO.StreamWriter(webRequest.GetRequestStream()))
                {
                    requestWriter.Write(postData);
                }

                var webResponse = string.Empty;
                using (var responseReader = new System.IO.StreamReader(webRequest.GetResponse().GetResponseStream()))
                {
                    webResponse = responseReader.ReadToEnd();
                    apiresponse = JsonConvert.DeserializeObject<APIResponse>(webResponse);
                }

                JObject jsonResponse = JObject.Parse(webResponse); //parse the response

                // If the reply has no body.txnToken, this line throws and control passes to the
                // catch with no token set.
                String txnToken = jsonResponse.SelectToken("body.txnToken").Value<string>(); // retrieve the transaction token
                order.orderid = apirequest.body.orderId;
                order.txnToken = txnToken;
                order.BookingAmount = amt.ToString();
                order.midnew = apirequest.body.mid;


                TokenId = order.txnToken;
                ViewBag.strToken = order.txnToken;
                ViewBag.orderid = order.orderid;
                // Bookingamtonly holds only RegAmt, while BookingAmount holds the full three-part
                // total.
                ViewBag.Bookingamtonly = Session["RegAmt"].ToString();
                ViewBag.BookingAmount = order.BookingAmount;
                ViewBag.Mid = order.midnew;
            }
            catch (Exception err)
            {

                // On any failure inside the try, the message is written into the response and
                // TokenId stays empty, so Payment still renders its view.
                Response.Write("<h3 style='color:red'; align='center'>" + err.Message + "</h3>");
            }

            return TokenId;
        }
    }
}
