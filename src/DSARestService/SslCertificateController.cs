/*
 * Deletes certificates that earlier installers placed in the local machine stores. From
 * TrustedPeople it removes every certificate with a fixed thumbprint and every one whose subject
 * matches the server host name; from Root it removes every certificate whose subject matches the
 * legacy root CA name. Both stores are opened read-write, which needs administrative rights. Any
 * exception is logged and swallowed, and the remaining steps are skipped.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using static Intel.DSA.CommonCore.Global;

namespace DSARestService
{
    public class SslCertificateController
    {
        /// <summary>
        /// Matched with FindByThumbprint; passing false for validOnly means expired or untrusted
        /// copies are removed too.
        /// </summary>
        private const string LEGACY_CERT_THUMBPRINT = "91259F6FDFD393892F845FE6DA04875F4EACBFD3";
        private const string LEGACY_ROOT_CA_CERT_NAME = "DSA Root CA";
        private const string SSL_CERT_NAME = "dsalocal.intel.com";

        /// <summary>
        /// Remove the web server cert and the DSA Root CA certificate that were added automatically by previous DSA installers.
        /// This will stop previous DSA versions from being able to communicate with DSA, including themselves.
        /// </summary>
        public void RemoveCertificates()
        {
            try
            {
                // remove DSA certificate
                var store = new X509Store(StoreName.TrustedPeople, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);

                var allDsaCertificates = store.Certificates.Find(X509FindType.FindByThumbprint, LEGACY_CERT_THUMBPRINT, false);
                foreach (var certificate in allDsaCertificates)
                {
                    Logging.TraceInformation("Removing certificate " + certificate.FriendlyName, GetType());
                    store.Remove(certificate);
                }

                // Runs while the TrustedPeople store is still open, because it searches and
                // removes in that same store.
                RemoveSslCertificate(store);

                store.Close();

                // remove DSA Root CA
                var rootStore = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                rootStore.Open(OpenFlags.ReadWrite);

                // FindBySubjectName matches any subject that contains this text, so every such
                // certificate in Root is removed, not just an exact match.
                var certificateCollection = rootStore.Certificates.Find(X509FindType.FindBySubjectName, LEGACY_ROOT_CA_CERT_NAME, false);

                foreach (var certificate in certificateCollection)
                {
                    Logging.TraceInformation("Removing certificate " + certificate.FriendlyName, GetType());
                    rootStore.Remove(certificate);
                }
                rootStore.Close();

            }
            catch (Exception e)
            {
                Logging.TraceError(e, GetType());
            }
        }

        /// <summary>
        /// The caller owns the store: it must already be open read-write, and it is not closed
        /// here.
        /// </summary>
        private void RemoveSslCertificate(X509Store trustedPeopleStore)
        {
            var collection = trustedPeopleStore.Certificates.Find(X509FindType.FindBySubjectName, SSL_CERT_NAME, false);
            foreach (var certificate in collection)
            {
                Logging.TraceInformation("Removing certificate " + certificate.FriendlyName, GetType());
                trustedPeopleStore.Remove(certificate);
            }
        }
    }
}
