/*
 * Holds the payment gateway settings, read from appSettings at each access, and the data the
 * Payment page shows. Oid makes order ids, and GetData fills the applicant, scheme and category
 * names from one applicantmaster row through clsGeneral.GetDataSet.
 */
using System;
using System.Configuration;
using System.Data;
using System.Threading;
using BusinessLayer;

namespace EntityLayer
{
    /// <summary>The merchant's settings for the payment gateway (Web.config appSettings), and the order of the Payment page.</summary>
    public class Constants
    {
        static int orderCount;

        public static string mid { get { return ConfigurationManager.AppSettings["MID"]; } }
        public static string key { get { return ConfigurationManager.AppSettings["MerchantKey"]; } }
        public static string websiteName { get { return ConfigurationManager.AppSettings["WebsiteName"]; } }
        public static string TransUrl { get { return ConfigurationManager.AppSettings["TransUrl"]; } }

        /// <summary>A new unique order id at each read.</summary>
        public static string Oid
        {
            // The timestamp goes down to the millisecond and the shared counter is appended, so
            // two reads in the same millisecond still differ in their suffix.
            get { return "ORD" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + Interlocked.Increment(ref orderCount); }
        }

        public string orderid { get; set; }
        public string txnToken { get; set; }
        public string BookingAmount { get; set; }
        public string midnew { get; set; }
        public string ApplicantName { get; set; }
        public string SchemeName { get; set; }
        public string Categoryname { get; set; }

        public void GetData(string applicantId)
        {
            DataSet ds = clsGeneral.GetDataSet(@"select a.applicantname, s.schemename, c.categoryname from applicantmaster a
                left join scheme s on s.schemeid = a.schemeid left join schemecategory c on c.categoryid = a.schemecategoryid
                where a.applicantid = @p0", Convert.ToInt32(applicantId));
            // Only the first row is read. An applicant id with no row throws here, while a missing
            // scheme or category leaves an empty name.
            ApplicantName = ds.Tables[0].Rows[0]["applicantname"].ToString();
            SchemeName = ds.Tables[0].Rows[0]["schemename"].ToString();
            Categoryname = ds.Tables[0].Rows[0]["categoryname"].ToString();
        }
    }
}
