/*
 * Shared helpers: sending mail with the configured SMTP settings, XML serialization of lists that
 * Db.FromXml reads back, tidying strings for links, reCAPTCHA checks, and a Password class that
 * does reversible AES encryption and random keys. Common's encrypt and random-string methods only
 * forward to Password, so both use the one key from EncryptionKey. Every member is static and
 * keeps no state between calls; configuration is read anew on each call.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Configuration;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Hosting;
using System.Xml.Serialization;

namespace LanleRia.BLL
{
    public static class Common
    {
        public static string GetRandomString(int length)
        {
            return Password.GetUniqueKey(length);
        }

        public static Guid generateGUID()
        {
            return Guid.NewGuid();
        }

        /// <summary>Sends an HTML mail as Web.config's system.net/mailSettings/smtp says (read here, as Mono's
        /// SmtpClient takes only the network settings from it); a "~/" pickup folder is under the site, found without
        /// the request, which an action that has awaited no longer has under Mono.</summary>
        public static void SendMail(string To, string Subject, string Body)
        {
            // GetSection is cast straight to SmtpSection, so a missing section leaves settings
            // null and the next line throws a NullReferenceException.
            var settings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            using (var client = new SmtpClient { DeliveryMethod = settings.DeliveryMethod })
            using (var message = new MailMessage(settings.From, To, Subject, Body) { IsBodyHtml = true })
            {
                string folder = settings.SpecifiedPickupDirectory.PickupDirectoryLocation;
                // Only a non-empty pickup location is applied: "~/App_Data/Mail" becomes
                // ApplicationPhysicalPath plus "App_Data/Mail", and an absolute folder is used as
                // given.
                if (!string.IsNullOrEmpty(folder))
                {
                    client.PickupDirectoryLocation = folder.StartsWith("~/") ? Path.Combine(HostingEnvironment.ApplicationPhysicalPath, folder.Substring(2)) : folder;
                }
                // Send failures propagate as exceptions; SendMailBravo turns them into text.
                client.Send(message);
            }
        }

        /// <summary>Sends like SendMail; returns "" once sent, else the error text.</summary>
        public static string SendMailBravo(string To, string Subject, string Body)
        {
            // Any exception, from a missing mail section as well as from a failed send, comes back
            // as its Message.
            try
            {
                SendMail(To, Subject, Body);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public static string CreateXMLForObject<T>(List<T> list)
        {
            using (var writer = new StringWriter())
            {
                // XmlSerializer writes the list under an ArrayOf root element; Db.FromXml builds
                // the same List<T> serializer, so writer and reader must use the same T.
                new XmlSerializer(typeof(List<T>)).Serialize(writer, list);
                return writer.ToString();
            }
        }

        public static string EncryptString(string text)
        {
            return Password.EncryptPassword(text);
        }

        public static string UnEncryptString(string text)
        {
            return Password.UnEncryptPassword(text);
        }

        /// <summary>Lower-case letters and digits joined by '-', for file names and links.</summary>
        public static string EncodeURL(string text)
        {
            // For example, "Hello, World!" is lowered to "hello, world!", each run of other
            // characters becomes one '-' to give "hello-world-", and the trim leaves
            // "hello-world". Null or all-symbol text gives "".
            return Regex.Replace((text ?? "").ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');
        }

        public static string UppercaseFirst(string text)
        {
            // Only the first character changes, so "abc" gives "Abc"; null or "" gives "".
            return string.IsNullOrEmpty(text) ? "" : char.ToUpper(text[0]) + text.Substring(1);
        }

        /// <summary>Asks the reCAPTCHA verify address; false on any failure.</summary>
        public static async Task<bool> ValidateCaptchaAsync(string response, string hostname)
        {
            try
            {
                // The secret is read from AppSettings["ReCaptcha.SecretKey"] on every call.
                string SecretKey = ConfigurationManager.AppSettings["ReCaptcha.SecretKey"];
                string result = await new WebClient().DownloadStringTaskAsync(string.Format("https://www.google.com/recaptcha/api/siteverify?secret={0}&response={1}", SecretKey, response));
                var obj = JObject.Parse(result);
                // The success flag and the reported hostname must both agree. A missing success
                // token makes the bool cast throw, and the catch turns that into false, as it does
                // for network and JSON errors.
                return (bool)obj.SelectToken("success") && (string)obj.SelectToken("hostname") == hostname;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>Passwords are kept AES-encrypted with the key in Web.config's EncryptionKey, so they can be read back.</summary>
    public static class Password
    {
        /// <summary>
        /// The alphabet has 57 characters and lacks I, O, l, 0 and 1; GetUniqueKey picks from it.
        /// </summary>
        const string KeyChars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";

        static ICryptoTransform Cipher(bool encrypt)
        {
            // SHA-256 turns configured text of any length into 32 bytes, so Aes gets a 256-bit
            // key. The IV is the key's first 16 bytes, so one key and one input always give the
            // same output. A missing EncryptionKey setting makes GetBytes throw.
            byte[] key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["EncryptionKey"]));
            var aes = Aes.Create();
            aes.Key = key;
            aes.IV = key.Take(16).ToArray();
            return encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor();
        }

        public static string EncryptPassword(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            // TransformFinalBlock pads with Aes's default PKCS7, so the cipher length is the UTF-8
            // length rounded up to the next 16 bytes (5 bytes become 16, and 16 bytes become 32)
            // before Base64.
            return Convert.ToBase64String(Cipher(true).TransformFinalBlock(bytes, 0, bytes.Length));
        }

        public static string UnEncryptPassword(string text)
        {
            // Text that is not Base64 throws a FormatException; text not made under the same key
            // generally fails the padding check and throws a CryptographicException.
            byte[] bytes = Convert.FromBase64String(text);
            return Encoding.UTF8.GetString(Cipher(false).TransformFinalBlock(bytes, 0, bytes.Length));
        }

        public static string GetUniqueKey(int size)
        {
            byte[] bytes = new byte[size];
            using (var random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(bytes);
            }
            // Each random byte picks one character by its value modulo 57, so byte 60 gives index
            // 3, which is 'D'; a size of 0 gives "".
            return new string(bytes.Select(b => KeyChars[b % KeyChars.Length]).ToArray());
        }
    }
}
