/*
 * Runs the application's SQL against PostgreSQL, and every query goes through the static
 * GetDataSet. GetDataSet opens a connection from the ValraVik connection string, binds each value
 * as @p0, @p1 and so on, and fills a DataSet whose Tables[0] holds the rows. The instance methods
 * are thin wrappers over it. Several of them feed the cascading lists district, scheme, category,
 * BHK type and floor, which GetListFromDataTable turns into drop-down items headed by a zero
 * entry. Others serve login, OTP checks, the preview, the booking report and document names. No
 * state is kept between calls, and each call opens and disposes its own connection.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Web.Mvc;
using Npgsql;

namespace BusinessLayer
{
    /// <summary>
    /// Holds no fields, so any instance behaves like any other; callers create one with new only to
    /// reach the instance queries.
    /// </summary>
    public class clsGeneral
    {
        /// <summary>Runs one SQL statement whose values are @p0, @p1, ... and returns its rows.</summary>
        public static DataSet GetDataSet(string sql, params object[] values)
        {
            // The connection string named ValraVik must exist in the config; if the entry is
            // missing, ConnectionStrings returns null and this line throws before any query runs.
            using (var con = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["ValraVik"].ConnectionString))
            using (var cmd = new NpgsqlCommand(sql, con))
            {
                // Values are bound by position, so GetRegAmt(4, 1, 2) binds p0=4, p1=1, p2=2. A
                // null value is sent as DBNull, so the parameter still exists and compares as SQL
                // NULL.
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
                DataSet ds = new DataSet();
                // Fill opens the closed connection itself and runs the command. Even when no row
                // matches, Tables[0] still exists with its columns, which callers rely on when
                // they index it directly.
                new NpgsqlDataAdapter(cmd).Fill(ds);
                return ds;
            }
        }

        public IEnumerable<SelectListItem> GetListFromDataTable(DataTable table, string textField, string valueField)
        {
            // The zero entry always comes first, so a table of two rows gives three items and an
            // empty table still gives one.
            List<SelectListItem> list = new List<SelectListItem> { new SelectListItem { Value = "0", Text = "---Select---" } };
            foreach (DataRow row in table.Rows)
                list.Add(new SelectListItem { Value = row[valueField].ToString(), Text = row[textField].ToString() });
            return list;
        }

        public DataSet GetDistrictNameByScheme()
        {
            // Lists only districts that have at least one scheme, and distinct keeps each district
            // once however many schemes it has.
            return GetDataSet("select distinct d.districtid, d.districtname from district d join scheme s on s.districtid = d.districtid order by d.districtname");
        }

        public DataSet GetSchemeByDistrict(int DistrictId)
        {
            return GetDataSet("select schemeid, schemename from scheme where districtid = @p0 order by schemeid", DistrictId);
        }

        public DataSet GetSchemeCategory(int SchemeId)
        {
            return GetDataSet("select categoryid, categoryname from schemecategory where schemeid = @p0 order by categoryid", SchemeId);
        }

        public DataSet BhkTypeByEnclave(int CategoryId)
        {
            return GetDataSet("select bhktypeid, bhkname from bhktype where categoryid = @p0 order by bhktypeid", CategoryId);
        }

        public DataSet FloorNoByBhkType(int BhkTypeId)
        {
            return GetDataSet("select floormasterid, floorno from floormaster where bhktypeid = @p0 order by floormasterid", BhkTypeId);
        }

        public DataSet GetTokenAmt(int FloorMasterId)
        {
            // Floors whose token amount is NULL give no row, so an empty table tells the caller
            // that floor has no amount.
            return GetDataSet("select tokenamount from floormaster where floormasterid = @p0 and tokenamount is not null", FloorMasterId);
        }

        public DataSet GetSchemeImagePath(int SchemeId)
        {
            return GetDataSet("select imagepath from scheme where schemeid = @p0", SchemeId);
        }

        public DataSet GetSchemeCategoryImagePath(int CategoryId)
        {
            return GetDataSet("select imagepath from schemecategory where categoryid = @p0", CategoryId);
        }

        public DataSet GetState()
        {
            return GetDataSet("select stateid, statename from state order by statename");
        }

        public DataSet GetDistrict(int StateId)
        {
            return GetDataSet("select districtid, districtname from district where stateid = @p0 order by districtname", StateId);
        }

        public DataSet GetReservation()
        {
            return GetDataSet("select reservationid, reservationname from reservation order by reservationid");
        }

        public DataSet GetHorizontalCategory()
        {
            return GetDataSet("select hcategoryid, hcategoryname from horizontalcategory order by hcategoryid");
        }

        public DataSet GetRelation()
        {
            return GetDataSet("select relationid, relationname from relation order by relationid");
        }

        public DataSet GetRegAmt(int SchemeId, int CategoryId, int ReservationId)
        {
            // All three keys must match; an unknown combination gives an empty table.
            return GetDataSet("select regamt from registrationamount where schemeid = @p0 and categoryid = @p1 and reservationid = @p2", SchemeId, CategoryId, ReservationId);
        }

        /// <summary>The newest earlier application of a mobile number; its columns are named as the form's fields.</summary>
        public DataSet GetAlloteeData(string MobileNo)
        {
            // Ordering by applicantid descending with limit 1 picks the highest id, so when a
            // number has several applications only the last inserted one is returned.
            return GetDataSet("select applicanttype, applicantname, gender, fathername, mobileno, dateofbirth, panno, maritalstatus, nomineename, nomineerelationid, applicantaddress, pincode, bankname, accountholdername, accountno, ifsccode from applicantmaster where mobileno = @p0 order by applicantid desc limit 1", MobileNo);
        }

        public DataSet GetUIDPWD(string UserName, string Password)
        {
            // The pair is matched as stored text in SQL; a returned row means both user name and
            // password matched.
            return GetDataSet("select username, password, applicantname from users where username = @p0 and password = @p1", UserName, Password);
        }

        /// <summary>The newest OTP of that number that is still valid (15 minutes).</summary>
        public DataSet GetOTPVerification(string OTPNo)
        {
            // The window uses the database clock: an OTP created 14 minutes ago matches, while one
            // created 16 minutes ago gives no row.
            return GetDataSet("select otpno, mobileno from otp where otpno = @p0 and createddate > now() - interval '15 minutes' order by otpid desc limit 1", OTPNo);
        }

        public DataSet GetPassword(string MobileNo)
        {
            // User names hold mobile numbers, so a row here means the number is registered;
            // clsLogin uses this to choose between sending an OTP and returning a message.
            return GetDataSet("select password from users where username = @p0", MobileNo);
        }

        public DataSet GetUserDetail(string UserName, string Password)
        {
            // Same query and columns as GetUIDPWD.
            return GetUIDPWD(UserName, Password);
        }

        public DataSet GetPriviewDetail(string MobileNo)
        {
            // Left joins keep the applicant row even when its scheme, category, relation or
            // district id has no match; those names then come back NULL.
            return GetDataSet(@"select a.applicantid, a.createddate, a.applicantname, s.schemename, c.categoryname, a.gender, a.fathername, a.mobileno,
                a.dateofbirth, a.panno, a.maritalstatus, a.nomineename, r.relationname, a.applicantaddress, d.districtname, a.pincode,
                a.bankname, a.accountholdername, a.accountno, a.ifsccode, a.paymenttype
                from applicantmaster a left join scheme s on s.schemeid = a.schemeid left join schemecategory c on c.categoryid = a.schemecategoryid
                left join relation r on r.relationid = a.nomineerelationid left join district d on d.districtid = a.districtid
                where a.mobileno = @p0 order by a.applicantid desc limit 1", MobileNo);
        }

        /// <summary>Applications created between two dates, of one scheme or, for 0, of every scheme.</summary>
        public DataSet GetDataForBookingReport(string Fromdate, string Todate, int SchemeId)
        {
            // The inner join on scheme drops applications whose scheme row is missing. Both bounds
            // are cast to dates, so a range whose from and to are the same day returns every
            // application created that day. A SchemeId of 0 makes @p2 = 0 true for every row, so
            // no scheme filter applies.
            return GetDataSet(@"select a.applicantid, a.createddate, a.applicantname, a.mobileno, s.schemename, c.categoryname, b.bhkname, f.floorno, a.registrationamt
                from applicantmaster a join scheme s on s.schemeid = a.schemeid left join schemecategory c on c.categoryid = a.schemecategoryid
                left join bhktype b on b.bhktypeid = a.bhk left join floormaster f on f.floormasterid = a.floor
                where a.createddate::date between @p0::date and @p1::date and (@p2 = 0 or a.schemeid = @p2) order by a.applicantid", Fromdate, Todate, SchemeId);
        }

        /// <summary>The names under which the registration saved an applicant's documents in FileUpload.</summary>
        public DataSet GetDataForBookingDoc(int ApplicantId, int SchemeId)
        {
            // Each name joins the applicant id, a letter code and the stored name, so applicant 12
            // with photopath photo.png gives 12_Phphoto.png. A NULL column makes its name NULL. A
            // nonzero SchemeId that differs from the applicant's scheme gives no row.
            return GetDataSet(@"select applicantid || '_Ph' || photopath as photopath, applicantid || '_P' || pancardpath as pancardpath,
                applicantid || '_R' || reservationcertificate as reservationcertificate, applicantid || '_F' || freedomfightercertificate as freedomfightercertificate,
                applicantid || '_H' || horizontalcertificate as horizontalcertificate
                from applicantmaster where applicantid = @p0 and (@p1 = 0 or schemeid = @p1)", ApplicantId, SchemeId);
        }
    }
}
