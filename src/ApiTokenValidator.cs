/*
 * Throws when the token response is null, empty or longer than 9192 characters; otherwise returns
 * the same string unchanged.
 */
using System;
using VeteransAffairs.Registries.Business;

namespace EFR_Lib
{
    public class ApiTokenValidator
    {
        private const int MAX_LENGTH = 9192;

        public string ValidateAndReturnToken(string tokenResponse)
        {
            if (string.IsNullOrEmpty(tokenResponse) 
                || tokenResponse.Length > MAX_LENGTH)
            {
                throw new Exception("TokenValidator: invalid token.");
            }
            return tokenResponse;
        }
    }
}
