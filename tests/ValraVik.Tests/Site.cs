/*
 * Drives the running site over HTTP as one browser for integration tests, each Site keeping its
 * own cookie container so its login session stays separate. Every request goes through Send, which
 * records the path the response finally came from, so tests can assert where a form post
 * redirected. Form posts first fetch the form page to copy its anti-forgery token. A stub service
 * on port 8090, shared by every instance, collects sent SMS messages, and tests read one-time
 * passwords and credentials from it. SignUp, LogIn and Register must run in that order on one
 * Site, because each step needs the cookies the one before it set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValraVik.Tests
{
    /// <summary>One browser on the running site (http://127.0.0.1:8080/), with its own cookies.</summary>
    public class Site
    {
        /// <summary>
        /// Static, so all Site instances and tests read the same stub state. Test parallelization
        /// is off for the assembly, so tests run one after another.
        /// </summary>
        public const string Stubs = "http://127.0.0.1:8090/";
        static readonly HttpClient stubs = new HttpClient { BaseAddress = new Uri(Stubs) };
        static readonly Random random = new Random();
        readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() })
            { BaseAddress = new Uri("http://127.0.0.1:8080/") };

        /// <summary>The address that the last request ended at, after its redirects.</summary>
        public string Path { get; private set; }

        /// <summary>
        /// Gives a ten-digit number starting with 9. The upper bound is exclusive, so the tail runs
        /// from 100000000 to 999999998, for example "9123456789".
        /// </summary>
        public static string NewMobile() => "9" + random.NextInt64(100000000, 999999999);

        public async Task<string> Send(HttpMethod method, string path, HttpContent content = null)
        {
            using var response = await client.SendAsync(new HttpRequestMessage(method, path) { Content = content });
            // RequestMessage is the last request after redirects were followed, and AbsolutePath
            // drops the host and query. A post that redirects to "/Login/VerifyOTP?x=1" therefore
            // stores "/Login/VerifyOTP".
            Path = response.RequestMessage.RequestUri.AbsolutePath;
            return await response.Content.ReadAsStringAsync();
        }

        public Task<string> Get(string path) => Send(HttpMethod.Get, path);

        public Task<string> Post(string path, params (string, string)[] fields) =>
            Send(HttpMethod.Post, path, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))));

        /// <summary>Opens the page of a form and posts the fields to it with the page's anti-forgery token.</summary>
        public async Task<string> Submit(string path, params (string, string)[] fields) =>
            await Post(path, fields.Append(("__RequestVerificationToken", Token(await Get(path)))).ToArray());

        /// <summary>
        /// When the page has no token field, the match fails and this returns an empty string,
        /// which is then posted as the token.
        /// </summary>
        public static string Token(string page) => Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

        /// <summary>An action's JSON answer, unwrapped where the action serialized a table into a JSON string.</summary>
        public static JsonElement Json(string answer)
        {
            var json = JsonDocument.Parse(answer).RootElement;
            // Actions that serialize a table return a JSON string such as "[{...}]". That string
            // is parsed a second time, and any other answer is returned as parsed.
            return json.ValueKind == JsonValueKind.String && json.GetString().StartsWith("[") ? JsonDocument.Parse(json.GetString()).RootElement : json;
        }

        public static async Task<string[]> Sms(string mobile) =>
            JsonSerializer.Deserialize<string[]>(await stubs.GetStringAsync("messages?to=" + mobile));

        /// <summary>
        /// Reads only the newest message to this number, so it must be called after the request
        /// that sent the OTP. With no messages at all, Last throws.
        /// </summary>
        public static async Task<string> LastOtp(string mobile) => Regex.Match((await Sms(mobile)).Last(), @"(\d{6}) +is the One Time Password").Groups[1].Value;

        public static Task<HttpResponseMessage> Stub(string path, string body = "") => stubs.PostAsync(path, new StringContent(body));

        public static Task<string> StubGet(string path) => stubs.GetStringAsync(path);

        /// <summary>Signs up a new applicant and answers the password that came by SMS.</summary>
        public async Task<string> SignUp(string mobile, string name)
        {
            await Submit("Login/Login", ("MobileNo", mobile), ("UserName", name));
            Assert.Equal("/Login/VerifyOTP", Path);
            // The OTP is fetched only after the login form has triggered its SMS.
            await Submit("Login/VerifyOTP", ("OTPNo", await LastOtp(mobile)));
            Assert.Equal("/", Path);
            // Group 2 is the password. Register logs in with the mobile number as the user name.
            return Regex.Match((await Sms(mobile)).Last(), @"User Name: (\d+) Password: +(\S+)").Groups[2].Value;
        }

        public Task<string> LogIn(string user, string password, string applicantType = "General") =>
            Submit("Login/LoginDetail", ("UserName", user), ("Password", password), ("ApplicantType", applicantType));

        /// <summary>Signs up, logs in, chooses the floor of a scheme's category and BHK, and registers with documents (no PAN card where pan is null); answers the preview.</summary>
        public async Task<string> Register(string mobile, string name, int scheme, int category, int bhk, int floor, string reservationPdf = null, string photo = "photo.png", string pan = "pan.png")
        {
            // The password from SignUp is used at once, so this Site's cookies carry the session
            // into the scheme choice.
            await LogIn(mobile, await SignUp(mobile, name));
            await Submit("Home/Home", ("DistrictId", "1"), ("SchemeId", scheme.ToString()), ("SchemeCategoryId", category.ToString()), ("BHK", bhk.ToString()), ("Floor", floor.ToString()));
            Assert.Equal("/ApplicantRegister/ApplicantRegister", Path);
            var form = new MultipartFormDataContent();
            // The multipart form bypasses Submit, so the token is scraped from the registration
            // page by hand.
            foreach (var (key, value) in new[] { ("__RequestVerificationToken", Token(await Get("ApplicantRegister/ApplicantRegister"))),
                ("MobileNo", mobile), ("ApplicantName", name), ("FatherName", "Ram Lal"), ("Gender", "Male"), ("DateOfBirth", "1990-05-01"),
                ("PanNo", "ABCDE1234F"), ("MaritalStatus", "Married"), ("NomineeName", "Sita Devi"), ("NomineeRelationId", "3"),
                ("ApplicantAddress", "12 Civil Lines"), ("StateId", "1"), ("DistrictId", "1"), ("PinCode", "244001"), ("IfscCode", "SBIN0000001"),
                ("BankName", "State Bank of India"), ("AccountHolderName", name), ("AccountNo", "1234567890"), ("ReservationId", "1"),
                ("RegistrationAmt", "5000"), ("HorizontalCategoryId", "1"), ("PaymentType", "Online") })
                form.Add(new StringContent(value), key);
            // The bytes are placeholder content, and the file name passed in sets the upload's
            // name and extension.
            form.Add(new ByteArrayContent(new byte[] { 1, 2, 3 }), "PhotoPath", photo);
            if (pan != null)
                form.Add(new ByteArrayContent(new byte[] { 4, 5, 6 }), "PanCardPath", pan);
            if (reservationPdf != null)
                form.Add(new ByteArrayContent(new byte[] { 7, 8, 9 }), "ReservationCertificate", reservationPdf);
            var preview = await Send(HttpMethod.Post, "ApplicantRegister/ApplicantRegister", form);
            Assert.Equal("/PriviewDetail/PriviewDetail", Path);
            return preview;
        }

        /// <summary>
        /// Returns an empty string when the preview shows no application number.
        /// </summary>
        public static string ApplicantId(string preview) => Regex.Match(preview, @"Application no.</th><td>(\d+)").Groups[1].Value;
    }
}
