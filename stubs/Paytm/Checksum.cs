// Stand-in for the payment gateway's checksum library, which is not on NuGet: it signs a request
// body with the merchant key as an HMAC-SHA256 in hex, the signature that stubs/services.py checks.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Paytm
{
    public static class Checksum
    {
        public static string generateSignature(string body, string key)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                return BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(body))).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
