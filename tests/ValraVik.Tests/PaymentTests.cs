/*
 * Takes a registered applicant from the preview to the Payment page and checks the order it
 * creates with the gateway service reached through Site.Stubs. The page's hidden fields carry
 * orderId, mid and txnToken, and the gateway's answer, posted to CallBack, must show up on the
 * receipt. One test swaps the merchant key the service checks, so the signature fails.
 */
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace ValraVik.Tests
{
    public class PaymentTests
    {
        /// <summary>
        /// Reads the value attribute of the input with that name; with no match, Groups[1].Value is
        /// an empty string, not null.
        /// </summary>
        static string Field(string page, string name) => Regex.Match(page, "name=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value;

        static async Task<string> PaymentPage(string name)
        {
            var site = new Site();
            await site.Register(Site.NewMobile(), name, 4, 1, 1, 1);
            // Posting the preview creates the order and lands on the Payment page.
            var page = await site.Post("PriviewDetail/PriviewDetail");
            Assert.Equal("/PaymentPage/Payment", site.Path);
            return page;
        }

        [Fact]
        public async Task PaymentGetsATokenForTheTotalAndTheGatewayReturnsToTheReceipt()
        {
            var page = await PaymentPage("Asha Verma");
            var orderId = Field(page, "orderId");
            // The page's total and the amount the service stored for the order must both be 5590.
            Assert.Contains("5590", page);
            Assert.Contains("Moradabad Awas Yojana", page);
            Assert.Contains("\"value\": \"5590\"", await Site.StubGet("orders/" + orderId));
            Assert.Contains("\"txnToken\": \"" + Field(page, "txnToken") + "\"", await Site.StubGet("orders/" + orderId));

            var showPaymentPage = new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("mid", Field(page, "mid")),
                new("orderId", orderId), new("txnToken", Field(page, "txnToken")) });
            var site = new Site();
            // The same order is shown twice: the first answer must carry TXN_FAILURE and, after
            // the call to the paid path, the second must carry TXN_SUCCESS. Each time the receipt
            // must show the order, the amount and that status.
            foreach (var status in new[] { "TXN_FAILURE", "TXN_SUCCESS" })
            {
                var gateway = await (await new HttpClient().PostAsync(Site.Stubs + "theia/api/v1/showPaymentPage", showPaymentPage)).Content.ReadAsStringAsync();
                Assert.Contains("action=\"http://127.0.0.1:8080/CallBack/CallBack\"", gateway);
                var receipt = await site.Post("CallBack/CallBack", ("ORDERID", Field(gateway, "ORDERID")), ("TXNAMOUNT", Field(gateway, "TXNAMOUNT")),
                    ("STATUS", Field(gateway, "STATUS")), ("RESPMSG", Field(gateway, "RESPMSG")));
                Assert.Contains(orderId, receipt);
                Assert.Contains("<td>5590</td>", receipt);
                Assert.Contains(status, receipt);
                await Site.Stub("orders/" + orderId + "/paid");
            }
        }

        [Fact]
        public async Task ApplicantWithADevanagariNameGetsAToken()
        {
            // A Devanagari name must still yield a token of 32 hex digits, so a body holding
            // non-ASCII text is signed as the service expects.
            Assert.Matches("name=\"txnToken\" value=\"[0-9a-f]{32}\"", await PaymentPage("आशा वर्मा"));
        }

        [Fact]
        public async Task RequestWithAWrongSignatureGetsNoTokenAndThePageShowsTheError()
        {
            // The finally block restores the key even when an assertion fails, so later tests get
            // tokens again.
            await Site.Stub("merchant-key", "another-merchant-key");
            try
            {
                var page = await PaymentPage("Asha Verma");
                Assert.DoesNotContain("txnToken", page);
                // With no token, the page shows the error in red and still shows the scheme.
                Assert.Contains("<h3 style='color:red'", page);
                Assert.Contains("Moradabad Awas Yojana", page);
            }
            finally
            {
                await Site.Stub("merchant-key", "merchant-key-of-this-machine");
            }
        }
    }
}
