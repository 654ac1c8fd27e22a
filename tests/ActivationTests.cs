using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using SelbeRio.Interface.DRM.Code.V4.Activation;
using SelbeRio.Interface.DRM.Code.V4.Activation.Converter;
using SelbeRio.Interface.DRM.Code.V4.Fingerprint.Storage;
using Stubs;
using UnityEngine;
using Xunit;

namespace SelbeRio.Tests
{
    public class ActivationTests
    {
        private const string Package = "com.test.game";

        /// <summary>
        /// Port 0 makes the OS pick a free port, which is released at once. The URL is then set in
        /// DRM_API_URL and also returned, so a LicenceServer can listen on it.
        /// </summary>
        private static string FreeLoopbackUrl()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = "http://127.0.0.1:" + port + "/DRM/V4/";
            Environment.SetEnvironmentVariable("DRM_API_URL", url);
            return url;
        }

        /// <summary>
        /// Stays null if the callback never ran, which fails the Equal asserts in the tests.
        /// </summary>
        private static ActivationStatusCode? Activate(string key, string packageName)
        {
            ActivationStatusCode? status = null;
            Activation.Activate(key, packageName, MacFingerprintStorage.Instance, (code, result, isTransmitError) => status = code);
            return status;
        }

        /// <summary>
        /// DES with the same eight ASCII bytes as key and IV, in .NET's default CBC mode with PKCS7
        /// padding, then Base64. This builds the old-format user_info record the converters read.
        /// </summary>
        private static string EncryptV3(string json)
        {
            using DES des = DES.Create();
            byte[] key = Encoding.ASCII.GetBytes("KEY_HERE");
            using ICryptoTransform encryptor = des.CreateEncryptor(key, key);
            byte[] plain = Encoding.UTF8.GetBytes(json);
            return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
        }

        /// <summary>
        /// Returns what ConvertToV4 returned, plus the flag and code raised through UpdateComplete.
        /// Both of those are null if the event was not raised during the call.
        /// </summary>
        private static (bool returned, bool? success, ConverterErrorCode? code) Upgrade(ActivationConverter converter, string v3Json)
        {
            bool? success = null;
            ConverterErrorCode? code = null;
            converter.UpdateComplete += (updated, error) => (success, code) = (updated, error);
            PlayerPrefs.SetString("user_info", EncryptV3(v3Json));
            using (new LicenceServer(FreeLoopbackUrl()))
            {
                bool returned = converter.ConvertToV4(Package, MacFingerprintStorage.Instance);
                // Removed before the server is disposed so no later test finds an old activation.
                PlayerPrefs.DeleteKey("user_info");
                return (returned, success, code);
            }
        }

        [Fact]
        public void MalformedRequestsAreRefusedBeforeSending()
        {
            FreeLoopbackUrl();
            // No server is started, only a fresh unused URL is set. These codes therefore come
            // from checks made before any request.
            Assert.Equal(ActivationStatusCode.INVALID_KEY, Activate("AB-CD", Package));
            Assert.Equal(ActivationStatusCode.INVALID_PACKAGE, Activate("ABC-DEF-GHI", ""));
        }

        [Fact]
        public void ActivationReportsTheServersRefusalAndNetworkErrors()
        {
            using (new LicenceServer(FreeLoopbackUrl()))
            {
                Assert.Equal(ActivationStatusCode.KEY_FAIL_NOT_FOUND, Activate("ABCDEFGHI", Package));
            }
            FreeLoopbackUrl();
            // Nothing listens on this new port, so a well-formed request fails to connect.
            Assert.Equal(ActivationStatusCode.NETWORK_ERROR, Activate("ABC-DEF-GHI", Package));
        }

        [Fact]
        public void ConvertersFindNothingWithoutAnOldActivation()
        {
            PlayerPrefs.DeleteKey("user_info");
            // With user_info removed, both converters report false. Neither test case gets far
            // enough to call back.
            Assert.False(new WindowsActivationV3Converter(null).ConvertToV4(Package, MacFingerprintStorage.Instance));
            Assert.False(new AndroidActivationConverter(null).ConvertToV4(Package, MacFingerprintStorage.Instance));
        }

        [Fact]
        public void WindowsConverterReportsTheServersUpgradeRefusal()
        {
            Assert.Equal((true, false, ConverterErrorCode.OLD_ACTIVATION_NOT_FOUND),
                Upgrade(new WindowsActivationV3Converter(null), "{\"Activated\":true,\"ActivationID\":42}"));
        }

        [Fact]
        public void AndroidConverterReportsTheRefusedKey()
        {
            Assert.Equal((true, false, ConverterErrorCode.INVALID_KEY_ID),
                Upgrade(new AndroidActivationConverter(null), "{\"Activated\":true,\"Key\":\"abc-def-ghi\"}"));
        }
    }
}
