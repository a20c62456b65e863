using System;
using System.Data;
using System.Web;
using BusinessLayer;

namespace EntityLayer
{
    public class clsLogin
    {
        static readonly Random random = new Random();

        public string UserName { get; set; }
        public string Password { get; set; }
        public string NewPassword { get; set; }
        public string RepeatPassword { get; set; }
        public string MobileNo { get; set; }
        public string ApplicantType { get; set; }
        public string OTPNo { get; set; }
        public string RoleId { get; set; }
        public string CreatedBy { get; set; }
        public string UserIp { get; set; }

        public string GetIp()
        {
            return HttpContext.Current.Request.UserHostAddress;
        }

        /// <summary>A registered number answers msg; any other gets a new OTP, answered as OTPNo.</summary>
        public DataSet ValidateMobile(string mobile)
        {
            return NewOtpUnless(mobile, true, "Mobile number is already registered.");
        }

        /// <summary>An unregistered number answers msg; a registered one gets a new OTP, answered as OTPNo.</summary>
        public DataSet ValidateMobileForgatePass(string mobile)
        {
            return NewOtpUnless(mobile, false, "Mobile number is not registered.");
        }

        private DataSet NewOtpUnless(string mobile, bool registered, string msg)
        {
            if ((new clsGeneral().GetPassword(mobile).Tables[0].Rows.Count > 0) == registered)
                return clsGeneral.GetDataSet("select @p0 as msg", msg);
            string otp;
            lock (random) otp = random.Next(100000, 1000000).ToString();
            return clsGeneral.GetDataSet("insert into otp (mobileno, otpno) values (@p0, @p1) returning otpno as OTPNo", mobile, otp);
        }

        /// <summary>Creates the user of MobileNo when OTPNo is the newest OTP sent to it; answers UserName and Password, or msg.</summary>
        public DataSet SaveData1(int action)
        {
            DataSet ds = clsGeneral.GetDataSet("select otpno from otp where mobileno = @p0 order by otpid desc limit 1", MobileNo);
            if (ds.Tables[0].Rows.Count == 0 || ds.Tables[0].Rows[0]["otpno"].ToString() != OTPNo)
                return clsGeneral.GetDataSet("select 'OTP does not match.' as msg");
            string password = Guid.NewGuid().ToString("N").Substring(0, 8);
            return clsGeneral.GetDataSet("insert into users (username, password, applicantname, roleid, createdby, userip) values (@p0, @p1, @p2, @p3, @p4, @p5) returning username as UserName, password as Password",
                MobileNo, password, UserName, Convert.ToInt32(RoleId), CreatedBy, UserIp);
        }

        /// <summary>Sets NewPassword as the password of UserName; returns the rows changed.</summary>
        public int SaveData(int action)
        {
            return clsGeneral.GetDataSet("update users set password = @p1 where username = @p0 returning username", UserName, NewPassword).Tables[0].Rows.Count;
        }
    }
}
