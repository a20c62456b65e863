/*
 * Checks the booking report and document view from the staff side. Registrations are made as
 * applicants; staff accounts then log in, land on the report page and list application ids for a
 * date range posted as yyyy-MM-dd. A district account sees only its scheme's applications, Admin
 * sees all of them, and an applicant gets no rows.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace ValraVik.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// Fails unless the login lands on the report page, where staff accounts start.
        /// </summary>
        static async Task<Site> Staff(string user, string password)
        {
            var site = new Site();
            await site.LogIn(user, password);
            Assert.Equal("/BookingReport/BookingReport", site.Path);
            return site;
        }

        /// <summary>
        /// Posts the range and returns each row's applicantid as text, so it compares with the id
        /// read from the preview.
        /// </summary>
        static async Task<string[]> Report(Site site, string from, string to) =>
            Site.Json(await site.Post("BookingReport/BookingReport", ("Fromdate", from), ("Todate", to))).EnumerateArray()
                .Select(r => r.GetProperty("applicantid").ToString()).ToArray();

        [Fact]
        public async Task StaffSeeTheApplicationsOfTheirSchemeTheAdminSeesAllAndAnApplicantNone()
        {
            var applicant = new Site();
            var moradabad = Site.ApplicantId(await applicant.Register(Site.NewMobile(), "Asha Verma", 4, 1, 1, 1));
            var gonda = Site.ApplicantId(await new Site().Register(Site.NewMobile(), "Ravi Kumar", 7, 3, 3, 3));
            var today = DateTime.Now.ToString("yyyy-MM-dd");
            // An applicant posting the same range gets no report rows back.
            Assert.DoesNotContain("applicantid", await applicant.Post("BookingReport/BookingReport", ("Fromdate", today), ("Todate", today)));

            var district = await Staff("Moradabad", "YOUR_MORADABAD_PASSWORD");
            Assert.Contains(moradabad, await Report(district, today, today));
            Assert.DoesNotContain(gonda, await Report(district, today, today));
            // A range with no applications gives an empty list.
            Assert.Empty(await Report(district, "2000-01-01", "2000-12-31"));

            var admin = await Staff("Admin", "YOUR_ADMIN_PASSWORD");
            Assert.Contains("Fromdate", await admin.Get("BookingReport/BookingReport"));
            Assert.Contains(moradabad, await Report(admin, today, today));
            Assert.Contains(gonda, await Report(admin, today, today));
        }

        [Fact]
        public async Task ViewDocumentLinksTheSavedFiles()
        {
            var id = Site.ApplicantId(await new Site().Register(Site.NewMobile(), "Asha Verma", 7, 3, 3, 3, "caste.pdf"));
            // The Gonda account gets the saved names back, joined as id, letter code and upload
            // name.
            var documents = Site.Json(await (await Staff("Gonda", "YOUR_GONDA_PASSWORD")).Get("BookingReport/ViewDocument?ApplicantId=" + id))[0];
            Assert.Equal(id + "_Phphoto.png", documents.GetProperty("photopath").GetString());
            Assert.Equal(id + "_Rcaste.pdf", documents.GetProperty("reservationcertificate").GetString());
            var file = await new HttpClient().GetByteArrayAsync("http://127.0.0.1:8080/FileUpload/" + id + "_Ppan.png");
            // The stored PAN card file must come back with exactly these bytes.
            Assert.Equal(new byte[] { 4, 5, 6 }, file);
            // The Moradabad account asking for a Gonda application gets an empty array, because
            // the scheme filter matches no row.
            Assert.Empty(Site.Json(await (await Staff("Moradabad", "YOUR_MORADABAD_PASSWORD")).Get("BookingReport/ViewDocument?ApplicantId=" + id)).EnumerateArray());
        }

        [Fact]
        public async Task PrivacyPolicyOpens()
        {
            // Needs no login: a new Site reads the page.
            Assert.Contains("<h2>Privacy policy</h2>", await new Site().Get("Privacypolicy/Privacypolicy"));
        }
    }
}
