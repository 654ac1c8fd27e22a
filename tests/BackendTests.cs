/*
 * Checks CodeDRMBackendV4's support and purchase answers in isolation. A fresh temporary folder is
 * set as XDG_DOCUMENTS_DIR and the License PlayerPrefs key is cleared before each test. Support is
 * true for a DRMV4Param and false for a plain string, and QuerySupport throws with no listener.
 * Purchase stays false both without a licence file and with one whose signature does not verify.
 */
using System;
using System.IO;
using SelbeRio.Interface.DRM.Code.V4;
using SelbeRio.Interface.DRM.Code.V4.Fingerprint.Storage;
using UnityEngine;
using Xunit;

namespace SelbeRio.Tests
{
    public class BackendTests
    {
        private readonly string Documents = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// xUnit constructs the class anew for each test, so every test gets its own documents
        /// folder. The licence file below is written under it.
        /// </summary>
        public BackendTests()
        {
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Documents);
            // Clears any licence left in PlayerPrefs by earlier tests.
            PlayerPrefs.DeleteKey("License");
        }

        /// <summary>
        /// Returns null if SuportStatusUpdated was not raised during QuerySupport.
        /// </summary>
        private static bool? Support(object param)
        {
            bool? answer = null;
            CodeDRMBackendV4 backend = new CodeDRMBackendV4();
            backend.SuportStatusUpdated += (response, target) => answer = response;
            backend.Initialize(param);
            backend.QuerySupport();
            return answer;
        }

        [Fact]
        public void SupportFollowsTheInitParamAndNeedsAListener()
        {
            Assert.True(Support(new DRMV4Param("Save", "com.test.game")));
            Assert.False(Support("not a param"));
            // Assert.Throws matches the exact type, so this requires a plain System.Exception, not
            // a subclass.
            Assert.Throws<Exception>(() => new CodeDRMBackendV4().QuerySupport());
        }

        [Fact]
        public void PurchaseIsFalseWithoutALicenceAndWithATamperedOne()
        {
            bool? answer = null;
            CodeDRMBackendV4 backend = new CodeDRMBackendV4();
            backend.PurchaseStatusUpdated += (response, target) => answer = response;
            backend.Initialize(new DRMV4Param("Save", "com.test.game"));

            backend.QueryPurchaseStatus();
            // No license.dat exists yet in the save folder.
            Assert.False(answer);

            answer = null;
            Directory.CreateDirectory(Path.Combine(Documents, "Save"));
            // The fingerprint and package match this machine and test, but the Signature is Base64
            // that is not a signature of these fields. The licence must therefore be rejected.
            File.WriteAllText(Path.Combine(Documents, "Save", "license.dat"),
                "{\"LicenseKey\":\"abc-def-ghi\",\"ActivationID\":7,\"Fingerprint\":\"" + MacFingerprintStorage.Instance.Fingerprint +
                "\",\"PackageName\":\"com.test.game\",\"AuthType\":\"MAC_ID\",\"NONCE\":1,\"Signature\":\"dGFtcGVyZWQ=\"}");

            backend.QueryPurchaseStatus();
            Assert.False(answer);
        }
    }
}
