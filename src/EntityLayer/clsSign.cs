/*
 * Carries the mobile number, user name and OTP of a sign-in form.
 */
namespace EntityLayer
{
    public class clsSign
    {
        public string MobileNo { get; set; }
        public string UserName { get; set; }
        public string OTPNo { get; set; }
    }
}
