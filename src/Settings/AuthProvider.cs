/*
 * Keeps the single user name and salted password hash that logins are checked against, and
 * persists them in the auth JSON file. A new instance loads the file or, if the file is missing or
 * unreadable, saves root with an empty password. SaveAuthInfo and IsUserExists both go through
 * HashPass, which turns a client value into the stored form.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using MiroNex.Common;

namespace MiroNex.Settings
{
    public class AuthProvider : IAuthProvider
    {
        AuthInfo AuthInfo { get; set; }
        private readonly object _saveLocker = new object();
        private const int PassHashIterations = 100000;
        /// <summary>
        /// Loads under the lock that SaveAuthInfo also takes; Monitor locks are reentrant, so the
        /// nested SaveAuthInfo calls here do not block.
        /// </summary>
        public AuthProvider()
        {
            lock (_saveLocker)
            {
                if (!File.Exists(MonitoringGlobals.AuthFile))
                {
                    SaveAuthInfo("root", string.Empty);
                    return;
                }

                try
                {
                    var json = File.ReadAllText(MonitoringGlobals.AuthFile);
                    AuthInfo = JsonConverter.DeserializeObject<AuthInfo>(json);
                }
                catch (Exception ex)
                {
                    // Any read or parse failure resets the credentials to root with an empty
                    // password and overwrites the file.
                    SaveAuthInfo("root", string.Empty);
                    MonitoringLogger.ErrorLogger.Error(ex, "can't read AuthInfo settings. set default value");
                }
            }
        }

        public bool IsUserExists(string userName, string pass, string debugInfo)
        {
            var userNames = "MONITORING username=" + AuthInfo.UserName + ", REQUEST username=" + userName;
            if (AuthInfo.UserName != userName)
            {
                MonitoringLogger.InfoLogger.Debug("FAIL '" + debugInfo + "': " + userNames);
                return false;
            }

            // Passing the stored value lets HashPass reuse its salt, so the right password
            // reproduces exactly the stored string.
            if (HashPass(pass, AuthInfo.PassHash) != AuthInfo.PassHash)
            {
                MonitoringLogger.InfoLogger.Debug("FAIL authInfo:" + userNames);
                return false;
            }

            return true;
        }

        public void SaveAuthInfo(string userName, string pass)
        {
            lock (_saveLocker)
            {
                pass = pass ?? string.Empty;
                var info = "SET NEW AUTH username=" + userName;
                MonitoringLogger.InfoLogger.Debug(info);
                // The plain password first becomes lowercase SHA-1 hex, the form that IsUserExists
                // receives; an empty password gives 40 hex characters.
                using (var sHA1 = new SHA1Managed())
                {
                    var bytes = Encoding.UTF8.GetBytes(pass);
                    var hash = sHA1.ComputeHash(bytes);
                    pass = string.Join("", hash.Select(b => b.ToString("x2")).ToArray());
                }
                // A fresh 16-byte salt in base64 (24 characters) plus ':' splits into two parts,
                // so HashPass derives a 32-byte value and returns salt:hash, 24 + 1 + 44 = 69
                // characters.
                pass = HashPass(pass, Convert.ToBase64String(RandomNumberGenerator.GetBytes(16)) + ":");

                AuthInfo = new AuthInfo(userName, pass);
                var authInfoJsonString = JsonConverter.SerializeObject(AuthInfo);
                File.WriteAllText(MonitoringGlobals.AuthFile, authInfoJsonString);
            }
        }

        /// <summary>
        /// Hashes pass, the SHA-1 hex that clients send, with the salt of savedHash ("salt:hash" in base64).
        /// A hash saved without salt is that SHA-1 hex itself, so pass is returned as it is.
        /// </summary>
        private static string HashPass(string pass, string savedHash)
        {
            var parts = savedHash.Split(':');
            if (parts.Length != 2)
                return pass;

            var hash = Rfc2898DeriveBytes.Pbkdf2(pass ?? string.Empty, Convert.FromBase64String(parts[0]), PassHashIterations, HashAlgorithmName.SHA512, 32);
            return parts[0] + ":" + Convert.ToBase64String(hash);
        }
    }
}
