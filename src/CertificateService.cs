/*
 * Loads a client X509 certificate on first request and keeps it for the instance. The Certificate
 * property calls GetCertificateFromStore, which reads the CertificateStore app setting and either
 * searches the local machine store by thumbprint or loads a file whose path is in
 * CertificateStoreFolder. The thumbprint comes from the database configuration or an app setting,
 * as CertificateThumbprintSource selects. An unset or unrecognized setting, or no match, ends in
 * an exception rather than a null certificate.
 */
using System;
using System.Configuration;
using System.Security.Cryptography.X509Certificates;

namespace EFR_Lib
{
    internal class CertificateService
    {
        const string APP_SETTINGS_CERTIFICATE_STORE = "CertificateStore";
        const string APP_SETTINGS_CERTIFICATE_STORE_FOLDER = "CertificateStoreFolder";
        const string APP_SETTINGS_CERTIFICATE_THUMBPRINT_SOURCE = "CertificateThumbprintSource";
        const string APP_SETTINGS_CERTIFICATE_THUMBPRINT = "CertificateThumbprint";

        const string CERTIFICATE_STORE_FOLDER = "Folder";
        const string CERTIFICATE_STORE_LOCAL_MACHINE = "LocalMachine";
        const string THUMBPRINT_SOURCE_DB = "Database";
        const string THUMBPRINT_SOURCE_CONFIG = "Web.Config";

        /// <summary>
        /// Created on first use and only needed when the thumbprint source is the database.
        /// </summary>
        VistaImagingConfigurationService _vistaImagingConfigurationService;
        VistaImagingConfigurationService ConfigurationService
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

        readonly object _locker = new object();
        X509Certificate2 _certificate;

        /// <summary>
        /// After a successful load the certificate is reused for the life of this instance; if
        /// loading throws, the field stays null and the next read tries again.
        /// </summary>
        internal X509Certificate2 Certificate
        {
            get
            {
                if (_certificate == null)
                {
                    // Loads run one at a time under _locker.
                    lock (_locker)
                    {
                        _certificate = GetCertificateFromStore();
                    }
                }
                return _certificate;
            }
        }

        X509Certificate2 GetCertificateFromStore()
        {
            X509Certificate2 certificate = null;

            string certificateStore = ConfigurationManager.AppSettings[APP_SETTINGS_CERTIFICATE_STORE];
            if (!String.IsNullOrEmpty(certificateStore))
            {
                // Store names compare case-insensitively; any other value, including an empty
                // setting, leaves certificate null and ends in the exception below.
                if (certificateStore.Equals(CERTIFICATE_STORE_LOCAL_MACHINE, StringComparison.OrdinalIgnoreCase))
                {
                    certificate = GetCertificateFromLocalMachine();
                }
                else if (certificateStore.Equals(CERTIFICATE_STORE_FOLDER, StringComparison.OrdinalIgnoreCase))
                {
                    certificate = GetCertificateFromFolder();
                }
            }

            if (certificate == null)
            {
                throw new Exception("Cannot get Certificate: Unknown Store or Not Found.");
            }

            return certificate;
        }

        X509Certificate2 GetCertificateFromLocalMachine()
        {
            X509Certificate2 certificate = null;

            // Opens the local machine's personal (My) store read-only; the finally block closes it
            // even when the thumbprint lookup throws.
            X509Store store = new X509Store(StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                var certCollection = store.Certificates;

                var thumbprint = GetCertificateThumbprint();
                // validOnly true skips certificates that fail validation, such as expired ones, so
                // they count as not found; with several matches the first is used.
                X509Certificate2Collection certificatesFound = certCollection.Find(
                                            X509FindType.FindByThumbprint,
                                            thumbprint,
                                            true);
                if (certificatesFound.Count > 0)
                {
                    certificate = certificatesFound[0];
                }
            }
            finally
            {
                store.Close();
            }

            return certificate;
        }

        X509Certificate2 GetCertificateFromFolder()
        {
            X509Certificate2 certificate = null;

            string folder = ConfigurationManager.AppSettings[APP_SETTINGS_CERTIFICATE_STORE_FOLDER];
            if (!string.IsNullOrEmpty(folder))
            {
                // The setting is treated as a path to a certificate file, loaded without a
                // password.
                certificate = new X509Certificate2(folder);
            }

            return certificate;
        }

        string GetCertificateThumbprint()
        {
            string thumbprint = null; ;

            string source = ConfigurationManager.AppSettings[APP_SETTINGS_CERTIFICATE_THUMBPRINT_SOURCE];
            if (!string.IsNullOrEmpty(source))
            {
                if (source.Equals(THUMBPRINT_SOURCE_DB, StringComparison.OrdinalIgnoreCase))
                {
                    // The database value comes from the configuration service's cached
                    // configuration.
                    thumbprint = ConfigurationService.GetConfiguration().CertificateThumbprint;
                }else if (source.Equals(THUMBPRINT_SOURCE_CONFIG, StringComparison.OrdinalIgnoreCase))
                {
                    thumbprint = ConfigurationManager.AppSettings[APP_SETTINGS_CERTIFICATE_THUMBPRINT];
                }
            }

            // Also rejects a recognized source whose value is empty, so the store is never
            // searched with a null thumbprint.
            if (string.IsNullOrEmpty(thumbprint))
            {
                throw new Exception("Cannot get Certificate Thumbprint: Unknown Source.");
            }

            return thumbprint;
        }
    }
}
