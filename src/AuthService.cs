using System;
using Newtonsoft.Json;
using System.Collections.Specialized;
using BitFactory.Logging;
using VeteransAffairs.Registries.Business.Utilities;

namespace EFR_Lib
{
    internal class AuthService
    {
        /// <summary>
        /// The number of hours to cache the vista imaging token.
        /// </summary>
        private const int CACHE_TTL_HOURS = 4;

        private const string CACHE_KEY_NAMESPACE = "IxdeNia.Registries.BusinessManager";

        private const string CACHE_KEY_CLASS = "AuthService";
        private const string ALL_COLLECTIONS_KEY = "AllAccessTokens";

        /// <summary>
        /// The fully qualified cache key of the collection of keys added for each user Id.
        /// This is used to remove all tokens from cache.
        /// </summary>
        private static readonly string _allCollectionsKey;

        /// <summary>
        /// Fetches the configuration information required to connect to the Vista Imaging API.
        /// </summary>
        private VistaImagingConfigurationService _vistaImagingConfigurationService;

        /// <summary>
        /// Provides the client certificate used for the token request.
        /// </summary>
        private CertificateService _certificateService;

        private ApiTokenValidator _tokenValidator;

        /// <summary>
        /// Gets the <see cref="VistaImagingConfigurationService"/> object.
        /// </summary>
        /// <value>
        /// The configuration service.
        /// </value>
        private VistaImagingConfigurationService ConfigurationService
        {
            get
            {
                if (_vistaImagingConfigurationService == null)
                {
                    _vistaImagingConfigurationService = new VistaImagingConfigurationService();
                }

                return _vistaImagingConfigurationService;
            }
        }

        /// <summary>
        /// Gets the <see cref="CertificateService"/> object.
        /// </summary>
        /// <value>
        /// The certificate service.
        /// </value>
        private CertificateService CertService
        {
            get
            {
                if (_certificateService == null)
                {
                    _certificateService = new CertificateService();
                }

                return _certificateService;
            }
        }

        private ApiTokenValidator TokenValidator
        {
            get
            {
                if (_tokenValidator == null)
                {
                    _tokenValidator = new ApiTokenValidator();
                }

                return _tokenValidator;
            }
        }

        /// <summary>
        /// Initializes the <see cref="AuthService"/> class.
        /// </summary>
        static AuthService()
        {
            // The key is built before RemoveAllCacheKeys runs, because the removal uses it;
            // swapping these two steps would remove under a null key.
            _allCollectionsKey = new CacheKey(
                CACHE_KEY_NAMESPACE,
                CACHE_KEY_CLASS,
                ALL_COLLECTIONS_KEY).Build();

            // Any tokens recorded under the collection key are cleared when the class is first
            // used, so tokens cached before this point are not reused after it.
            RemoveAllCacheKeys();
        }

        /// <summary>
        /// Gets the token, this method will also refresh the token if the cached expiration time is older 
        /// than the configured number of hours.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <returns>The access token for the user.</returns>
        internal AccessToken GetToken(string userId)
        {
            var cacheKey = GetCacheKey(userId);
            var accessToken = RefreshToken(cacheKey, userId);

            // A cached token is replaced once it is four hours old, or when today's day of the
            // month differs from the cached one. CacheDateTime must be in UTC for this comparison
            // to hold.
            if (DateTime.UtcNow >= accessToken.CacheDateTime.AddHours(CACHE_TTL_HOURS) || DateTime.UtcNow.Day != accessToken.CacheDateTime.Day)
            {
                // The entry must be cleared first; otherwise GetAdd would just return the stale
                // cached token again.
                CacheHelper.Clear(cacheKey);
                accessToken = RefreshToken(cacheKey, userId);
            }

            return accessToken;
        }

        /// <summary>
        /// Refreshes the token.
        /// </summary>
        /// <param name="cacheKey">The cache key.</param>
        /// <param name="userId">The user identifier.</param>
        /// <returns>The cached or newly requested access token.</returns>
        private AccessToken RefreshToken(string cacheKey, string userId)
        {
            // The factory only runs when nothing is cached under the key. Any exception is logged
            // and rethrown, so a failed request caches nothing. The 60 is passed to CacheHelper as
            // given.
            return CacheHelper.GetAdd(cacheKey, () =>
            {
                try
                {
                    var response = WebRequestor.Get(
                        ConfigurationService.GetConfiguration().TokenEndpoint,
                        CertService.Certificate,
                        userId,
                        GetTokenRequestHeaders(userId),
                        "application/json");

                    var tokenResponse = TokenValidator.ValidateAndReturnToken(response);

                    // The user's cache key is recorded in the collection so that RemoveAllCacheKeys
                    // can find it later.
                    CacheHelper.AddKeyToCollection(_allCollectionsKey, cacheKey);

                    return new AccessToken(tokenResponse);
                }
                catch (Exception ex)
                {
                    Logging.WriteLog(userId, "AuthService.RefreshToken", ex);
                    // Rethrowing with "throw ex" resets the stack trace to this line.
                    throw ex;
                }
            }, 60);
        }

        /// <summary>
        /// Gets the authentication headers for the Vista Imaging HTTP request.
        /// </summary>
        /// <param name="accessToken">The access token.</param>
        /// <returns>A headers object.</returns>
        internal static NameValueCollection GetAuthRequestHeaders(string accessToken)
        {
            return new NameValueCollection {
                    {"apiToken", accessToken}
                };
        }

        /// <summary>
        /// Gets the token request headers: the user identifier without its domain.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <returns>
        /// A headers object.
        /// </returns>
        private static NameValueCollection GetTokenRequestHeaders(string userId)
        {
            string id = null;
            if (!string.IsNullOrEmpty(userId))
            {
                var ids = userId.Split('\\');
                if (ids.Length == 2)
                {
                    id = ids[1];
                }
                else
                {
                    id = userId;
                }
            }

            return new NameValueCollection 
            {
                {"userId", id}
            };
        }

        /// <summary>
        /// Gets the cache key associate to the user
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <returns>The cache key for the user's token.</returns>
        private static string GetCacheKey(string userId)
        {
            // Each user gets a separate cache entry because userId is part of the key.
            return new CacheKey(CACHE_KEY_NAMESPACE, CACHE_KEY_CLASS, "GetToken")
                .AddPart(userId)
                .Build();
        }

        /// <summary>
        /// Removes all cache keys for AuthService.GetToken( string userId ) that the CacheHelper.AddKeyToCollection( string collectionKey, string key ) has added.
        /// </summary>
        private static void RemoveAllCacheKeys()
        {
            CacheHelper.RemoveCollection(_allCollectionsKey);
        }
    }
}
