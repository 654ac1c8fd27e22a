/*
 * Base for server response data that carries a signature. Subclasses implement Verify and call
 * VerifySignature with their field values in a fixed order. Verification joins the fields with
 * ';', decodes an embedded Base64 DER X.509 certificate with BouncyCastle, and checks the
 * signature as SHA-256 ECDSA against the certificate's public key. Failures in decoding or
 * certificate parsing return false instead of throwing.
 */
using System;

using Org.BouncyCastle.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using UnityEngine;
using System.Text;

namespace SelbeRio.Interface.DRM.Code.V4
{
    public abstract class SingedResponseData
    {

        /// <summary>
        /// Expected to hold the Base64 of a DER-encoded ECDSA signature, the format that
        /// BouncyCastle's SHA-256withECDSA signer verifies.
        /// </summary>
        public string Signature;

        public abstract bool Verify(object param);

        private string PublicKeyPem
        {
            get
            {
                return "MIIB+zCCAVygAwIBAgIUGGqcZBtqNwHUbj0YTKhHTcuqmwUwCgYIKoZIzj0EAwIwDjEMMAoGA1UEAwwDRFJNMCAXDTI1MDQwNDExMzEzMloYDzIxMjUwMzExMTEzMTMyWjAOMQwwCgYDVQQDDANEUk0wgZswEAYHKoZIzj0CAQYFK4EEACMDgYYABAGgGEcyd9pbXbhynVbXOvSlvV/efmAnosFL94tNiMEqP0RcCeRxCQ6fh1rFSRHO2mcIfRItlFYRNGaDFGFkTH+9+AEMOroyni6iBE3RG+tzWoY/lk21Oqtl2z+0GZQi3uCzYK1n7swD7CEnntBgcg0//BFpjWS9PbBmnAjATSgwyoOKs6NTMFEwHQYDVR0OBBYEFF5ciYQlyjKviwWEITLGEgTrTgrHMB8GA1UdIwQYMBaAFF5ciYQlyjKviwWEITLGEgTrTgrHMA8GA1UdEwEB/wQFMAMBAf8wCgYIKoZIzj0EAwIDgYwAMIGIAkIApXSPRkI70XDxczIJ38Swc/K0CLSp2RVNWk9i2MErTbRpRtgtr0/peeOl7Csz9UyDI0FTJK0ZTnTpOrByXOFsTlQCQgGar7FdHv9RjGeqbk2GIsMTp4+IGtckrMm/HLCPmBHuaiiaj/TrqfelJE7ZTYiU3nqf3X1FtJAUfm1uhGuDK2/GVg==";
            }
        }

        /// <summary>
        /// Returns false before any cryptography for a null or empty field list or a missing
        /// Signature. Field order matters: ["abc","1"] is verified as the UTF-8 bytes of "abc;1".
        /// </summary>
        protected bool VerifySignature(string[] fields)
        {

            if (fields == null || fields.Length == 0 || string.IsNullOrEmpty(this.Signature))
            {
                return false;
            }

            string joined = string.Join(";", fields);

            byte[] dataBytes = Encoding.UTF8.GetBytes(joined);

            byte[] signatureBytes;

            try
            {
                signatureBytes = Convert.FromBase64String(this.Signature);
            }
            catch (Exception ex)
            {
                ex.ToString();
                return false;
            }

            byte[] pem = null;

            try
            {
                // The certificate is decoded and parsed again on every call; nothing is cached
                // between verifications.
                pem = Convert.FromBase64String(this.PublicKeyPem);
            }
            catch (Exception ex)
            {
                ex.ToString();
                return false;
            }

            X509Certificate pubCert;

            try
            {
                pubCert = new X509CertificateParser().ReadCertificate(pem);
            }
            catch (Exception ex)
            {
                ex.ToString();
                return false;
            }

            ISigner signerSpawn = SignerUtilities.GetSigner("SHA-256withECDSA");

            // Passing false initializes the signer for verification instead of signing.
            signerSpawn.Init(false, pubCert.GetPublicKey());
            signerSpawn.BlockUpdate(dataBytes, 0, dataBytes.Length);

            return signerSpawn.VerifySignature(signatureBytes);
        }

    }
}
