/*
 * Joins user and password as "user:password", encodes it as ISO-8859-1 bytes, then Base64; "a","b"
 * gives "YTpi".
 */
using System;
using System.Text;

namespace EFR_Lib
{
    public class AuthHelper
    {
        public static string GetEncodedSimpleAuthorizationHeader(string userName, string password)
        {
            return Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(string.Format("{0}:{1}", userName, password)));
        }
    }
}
