/*
 * Reads the installation fingerprint once and checks it is not blank. It also checks that the same
 * value is stored in PlayerPrefs under INST_ID and in a file named fingerprint under
 * Application.persistentDataPath.
 */
using System.IO;
using SelbeRio.Interface.DRM.Code.V4.Fingerprint.Storage;
using UnityEngine;
using Xunit;

namespace SelbeRio.Tests
{
    public class FingerprintTests
    {
        [Fact]
        public void InstalationFingerprintKeepsTheIdItHandsOut()
        {
            string id = InstalationFingerprint.Instance.Fingerprint;

            Assert.False(string.IsNullOrWhiteSpace(id));
            Assert.Equal(id, PlayerPrefs.GetString("INST_ID"));
            Assert.Equal(id, File.ReadAllText(Path.Combine(Application.persistentDataPath, "fingerprint")));
        }
    }
}
