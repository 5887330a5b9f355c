/*
 * Holds two immutable value sets. One is a certificate thumbprint with token and study-query
 * endpoint strings. The other is a token string stamped with the UTC time at which the object was
 * created.
 */
using System;

namespace EFR_Lib
{
    public class VistaImagingConfiguration
    {
        public string CertificateThumbprint { get; }
        public string TokenEndpoint { get; }
        public string StudyQueryEndpoint { get; }

        public VistaImagingConfiguration(string certificateThumbprint, string tokenEndpoint, string studyQueryEndpoint)
        {
            CertificateThumbprint = certificateThumbprint;
            TokenEndpoint = tokenEndpoint;
            StudyQueryEndpoint = studyQueryEndpoint;
        }
    }

    public class AccessToken
    {
        public string Value { get; }
        public DateTime CacheDateTime { get; }

        public AccessToken(string value)
        {
            Value = value;
            // The stamp is taken at construction, so any age check counts from when this object
            // was made.
            CacheDateTime = DateTime.UtcNow;
        }
    }
}
