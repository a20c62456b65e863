/*
 * Walks the flat choice and the registration as a logged-in applicant. The cascading look-ups
 * answer JSON lists whose Value fields are compared in order, starting with the zero entry. The
 * chosen flat is then submitted, registrations reach the preview, and their uploaded documents are
 * fetched from FileUpload. Expected ids and names rest on the database's fixed rows, such as
 * scheme 4 Moradabad in district 1 and scheme 7 Gonda.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace ValraVik.Tests
{
    public class FlatTests
    {
        /// <summary>
        /// Takes the Value of each array item, so the zero entry plus scheme 4 gives ["0", "4"].
        /// </summary>
        static string[] Values(string answer) => Site.Json(answer).EnumerateArray().Select(i => i.GetProperty("Value").GetString()).ToArray();

        [Fact]
        public async Task ChoosingAFlatCascadesAndGoesOnToRegistration()
        {
            var site = new Site();
            var mobile = Site.NewMobile();
            await site.LogIn(mobile, await site.SignUp(mobile, "Asha Verma"));
            Assert.Contains("agree to the terms", await site.Get("Home/TermsCondition"));
            Assert.Contains("Moradabad", await site.Get("Home/Home"));
            // Each step feeds the next: district 1 offers scheme 4, scheme 4 offers categories 1
            // and 6, category 1 offers BHK type 1, and BHK type 1 offers floors 1 and 8.
            Assert.Equal(new[] { "0", "4" }, Values(await site.Get("Home/GetDistrict?DistrictId=1")));
            Assert.Equal(new[] { "0", "1", "6" }, Values(await site.Get("Home/GetCategory?SchemeId=4")));
            Assert.Equal(new[] { "0", "1" }, Values(await site.Get("Home/GetBHkList?EnclaveId=1")));
            Assert.Equal(new[] { "0", "1", "8" }, Values(await site.Get("Home/GetFloorList?BhkTypeID=1")));
            Assert.EndsWith(".png", Site.Json(await site.Get("Home/GetSchemePath?SchemeId=4"))[0].GetProperty("imagepath").GetString());
            Assert.EndsWith(".png", Site.Json(await site.Get("Home/GetSchemeCategoryPath?Categoryid=1"))[0].GetProperty("imagepath").GetString());

            // Floor 8 has no token amount, so the form comes back with the message and its fields.
            // Floor 1 has an amount of 25000 and moves on to the registration page.
            var page = await site.Submit("Home/Home", ("DistrictId", "1"), ("SchemeId", "4"), ("SchemeCategoryId", "1"), ("BHK", "1"), ("Floor", "8"));
            Assert.Contains("Token Amount Not available", page);
            Assert.Contains("name=\"Floor\"", page);
            Assert.Contains("token amount 25000", await site.Submit("Home/Home", ("DistrictId", "1"), ("SchemeId", "4"), ("SchemeCategoryId", "1"), ("BHK", "1"), ("Floor", "1")));
            Assert.Equal("/ApplicantRegister/ApplicantRegister", site.Path);
        }

        [Fact]
        public async Task RegistrationsReachThePreviewAndSaveTheirDocumentsOfTheRightTypes()
        {
            // Two applicants on different schemes, each uploading a reservation certificate, so
            // all three document kinds get saved.
            foreach (var (name, scheme, category, bhk, floor, schemeName) in new[] { ("Asha Verma", 4, 1, 1, 1, "Moradabad"), ("Ravi Kumar", 7, 3, 3, 3, "Gonda") })
            {
                var site = new Site();
                var mobile = Site.NewMobile();
                var preview = await site.Register(mobile, name, scheme, category, bhk, floor, "caste.pdf");
                Assert.Contains(name, preview);
                Assert.Contains(mobile, preview);
                Assert.Contains(schemeName + " Awas Yojana", preview);
                Assert.Contains("1990-05-01", preview);
                var id = Site.ApplicantId(preview);
                // Saved names join the id, a letter code and the upload name, so id 57 gives
                // 57_Phphoto.png; each file must be served with status 200.
                foreach (var saved in new[] { id + "_Phphoto.png", id + "_Ppan.png", id + "_Rcaste.pdf" })
                    Assert.Equal(200, (int)(await new HttpClient().GetAsync("http://127.0.0.1:8080/FileUpload/" + saved)).StatusCode);
            }

            // A photo uploaded as a text file, with no PAN card, still reaches the preview, but
            // the text file is not stored, so fetching it gives 404.
            var other = Site.ApplicantId(await new Site().Register(Site.NewMobile(), "Mala Devi", 4, 1, 1, 1, photo: "photo.txt", pan: null));
            Assert.Equal(404, (int)(await new HttpClient().GetAsync("http://127.0.0.1:8080/FileUpload/" + other + "_Phphoto.txt")).StatusCode);
            var stranger = new Site();
            // A Site that never logged in is sent back to the root when it asks for the preview.
            await stranger.Get("PriviewDetail/PriviewDetail");
            Assert.Equal("/", stranger.Path);
        }

        [Fact]
        public async Task LookUpsAnswerDistrictsAmountsAllotteesBanksAndPlaces()
        {
            var site = new Site();
            var mobile = Site.NewMobile();
            await site.Register(mobile, "Asha Verma", 4, 1, 1, 1);
            // State 2 has one district, id 6, and reservation 2 carries a registration amount of
            // 2500.
            Assert.Equal(new[] { "0", "6" }, Values(await site.Get("ApplicantRegister/GetDistrict?StateId=2")));
            Assert.Equal(2500, Site.Json(await site.Post("ApplicantRegister/GetResevationAmountDetail", ("ReservationId", "2")))[0].GetProperty("regamt").GetInt32());

            // A number that already applied gets its earlier father's name back. An unknown number
            // gets the text 3, and a user logged in as Allottee asking about another user's number
            // gets 2.
            Assert.Equal("Ram Lal", Site.Json(await site.Post("ApplicantRegister/GetAlloteeDetail", ("MobileNo", mobile)))[0].GetProperty("fathername").GetString());
            Assert.Equal("\"3\"", await site.Post("ApplicantRegister/GetAlloteeDetail", ("MobileNo", Site.NewMobile())));
            var other = new Site();
            var otherMobile = Site.NewMobile();
            await other.LogIn(otherMobile, await other.SignUp(otherMobile, "Ravi Kumar"), "Allottee");
            Assert.Equal("\"2\"", await other.Post("ApplicantRegister/GetAlloteeDetail", ("MobileNo", mobile)));

            // IFSC and PIN look-ups answer a bank or a place for known codes, and no bank or a No
            // records found text for unknown ones.
            Assert.Contains("State Bank of India", await site.Get("ApplicantRegister/SearchIfsc?IfscCode=SBIN0000001"));
            Assert.DoesNotContain("BANK", await site.Get("ApplicantRegister/SearchIfsc?IfscCode=NONE0000000"));
            Assert.Contains("Moradabad", await site.Get("ApplicantRegister/SearchPinCode?PinCode=244001"));
            Assert.Contains("No records found", await site.Get("ApplicantRegister/SearchPinCode?PinCode=999999"));
        }
    }
}
