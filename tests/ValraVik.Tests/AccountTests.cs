/*
 * Drives the login, sign-up, forgotten-password and change-password pages through Site, checking
 * the text each page answers and the Path a request ends on. Each test takes its numbers from
 * Site.NewMobile and signs them up itself. It reads the texts sent to a number with Site.Sms and
 * that number's newest OTP with Site.LastOtp.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace ValraVik.Tests
{
    public class AccountTests
    {
        [Fact]
        public async Task LogInPageOpensAtTheRootAndRefusesAWrongPassword()
        {
            var site = new Site();
            Assert.Contains("name=\"UserName\"", await site.Get("/"));
            // An unknown user name gets the login error back in the page.
            Assert.Contains("Please fill correct User id and Password", await site.LogIn("nobody", "wrong"));
        }

        [Fact]
        public async Task SignUpSendsAnOtpThenCredentialsThatLogIn()
        {
            var site = new Site();
            var mobile = Site.NewMobile();
            var password = await site.SignUp(mobile, "Asha Verma");
            // Credentials arrive by text: the last message to the number names it as the user
            // name, and the returned password must then log in and land on the terms page.
            Assert.Contains("User Name: " + mobile, (await Site.Sms(mobile)).Last());
            await site.LogIn(mobile, password);
            Assert.Equal("/Home/TermsCondition", site.Path);
        }

        [Fact]
        public async Task SignUpRefusesARegisteredNumberAWrongOtpAndAnotherNumbersOtp()
        {
            var site = new Site();
            var mobile = Site.NewMobile();
            await site.SignUp(mobile, "Asha Verma");
            // Signing up the same number a second time is answered with a message instead of an
            // OTP step.
            Assert.Contains("Mobile number is already registerd.", await site.Submit("Login/Login", ("MobileNo", mobile), ("UserName", "Asha Verma")));

            // This Site starts a sign-up for a new number. A made-up OTP is refused, and so is the
            // real newest OTP of a number started from a second Site, since it was not sent to
            // this Site's number.
            await site.Submit("Login/Login", ("MobileNo", Site.NewMobile()), ("UserName", "Ravi Verma"));
            Assert.Contains("OTP is not correct.", await site.Submit("Login/VerifyOTP", ("OTPNo", "wrong")));
            var other = Site.NewMobile();
            await new Site().Submit("Login/Login", ("MobileNo", other), ("UserName", "Mala Devi"));
            Assert.Contains("Otp does not match.", await site.Submit("Login/VerifyOTP", ("OTPNo", await Site.LastOtp(other))));
        }

        [Fact]
        public async Task ForgottenPasswordIsSentByOtpAndAnUnregisteredNumberOrAnotherNumbersOtpIsRefused()
        {
            var site = new Site();
            var mobile = Site.NewMobile();
            var password = await site.SignUp(mobile, "Asha Verma");
            // A registered number is moved on to the OTP page.
            await site.Submit("Login/ForgetPassword", ("MobileNo", mobile));
            Assert.Equal("/Login/VerifyOTPForgatePass", site.Path);
            // A second user's valid OTP, the newest for that user's own number, must not unlock
            // the first user's reset.
            var second = new Site();
            var other = Site.NewMobile();
            await second.SignUp(other, "Ravi Verma");
            await second.Submit("Login/ForgetPassword", ("MobileNo", other));
            Assert.Contains("OTP is not correct.", await site.Submit("Login/VerifyOTPForgatePass", ("OTPNo", await Site.LastOtp(other))));
            // The right OTP returns to the root and texts the password sign-up gave, so the reset
            // sends the existing password without making a new one.
            await site.Submit("Login/VerifyOTPForgatePass", ("OTPNo", await Site.LastOtp(mobile)));
            Assert.Equal("/", site.Path);
            Assert.Contains("Password:  " + password, (await Site.Sms(mobile)).Last());

            // A number that never signed up is refused with a message.
            Assert.Contains("Mobile number Not registerd", await site.Submit("Login/ForgetPassword", ("MobileNo", Site.NewMobile())));
        }

        [Fact]
        public async Task ChangedPasswordLogsInAndTheOldOneNoLonger()
        {
            var site = new Site();
            var mobile = Site.NewMobile();
            var password = await site.SignUp(mobile, "Asha Verma");
            // Mismatched new passwords and a wrong old password are each answered with their own
            // message.
            Assert.Contains("New Password and Confirm Password are not Same", await site.Submit("ChangePassword/ChangePassword",
                ("UserName", mobile), ("Password", password), ("NewPassword", "new-secret"), ("RepeatPassword", "other"), ("MobileNo", mobile)));
            Assert.Contains("Old Password not Correct.", await site.Submit("ChangePassword/ChangePassword",
                ("UserName", mobile), ("Password", "wrong"), ("NewPassword", "new-secret"), ("RepeatPassword", "new-secret"), ("MobileNo", mobile)));

            await site.Submit("ChangePassword/ChangePassword",
                ("UserName", mobile), ("Password", password), ("NewPassword", "new-secret"), ("RepeatPassword", "new-secret"), ("MobileNo", mobile));
            // Valid input moves on to an OTP step, and the password changes only after the right
            // OTP, as the logins below show.
            Assert.Equal("/ChangePassword/VerifyOTPChangePass", site.Path);
            Assert.Contains("OTP is not correct.", await site.Submit("ChangePassword/VerifyOTPChangePass", ("OTPNo", "wrong")));
            await site.Submit("ChangePassword/VerifyOTPChangePass", ("OTPNo", await Site.LastOtp(mobile)));
            Assert.Equal("/", site.Path);

            // The old password now fails and the new one reaches the terms page, each tried on a
            // new Site so the earlier session plays no part.
            Assert.Contains("Please fill correct User id", await new Site().LogIn(mobile, password));
            var next = new Site();
            await next.LogIn(mobile, "new-secret");
            Assert.Equal("/Home/TermsCondition", next.Path);
        }
    }
}
