using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace LanleRia.Tests
{
    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<Site> { }

    /// <summary>The built site (src/bin) copied to a fresh folder and started with start.sh on its own port.</summary>
    public class Site : IDisposable
    {
        public const string Admin = "admin@lanleria.local";
        public const string Base = "http://127.0.0.1:8089/";
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "lanleria-" + Guid.NewGuid().ToString("N"));
        public string AdminPassword;
        readonly Process process;

        public Site()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!System.IO.File.Exists(Path.Combine(root, "start.sh"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            Run("bash", "-c \"mkdir -p '" + Folder + "/App_Data' && cd '" + root + "/src' && cp -r bin Areas Global.asax Web.config '" + Folder
                + "' && cp App_Data/schema.sql '" + Folder + "/App_Data'\"");
            process = Process.Start(new ProcessStartInfo("bash", "'" + root + "/start.sh' 8089 '" + Folder + "'") { UseShellExecute = false });
            var client = new Client();
            for (int i = 0; i < 300; i++)
            {
                try
                {
                    if (client.Get("").Result.Contains("<h1>LanleRia</h1>")) return;
                }
                catch (AggregateException) { }
                Thread.Sleep(1000);
            }
            throw new Exception("The site did not start.");
        }

        static string Run(string file, string arguments)
        {
            var run = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            string output = run.StandardOutput.ReadToEnd();
            run.WaitForExit();
            return output.Trim();
        }

        /// <summary>Runs SQL on the site's database with the sqlite3 shell; returns what it prints.</summary>
        public string Sql(string sql)
        {
            return Run("sqlite3", "'" + File("App_Data", "LanleRia.db") + "' \"" + sql + "\"");
        }

        public void Dispose()
        {
            Run("kill", process.Id.ToString());
            process.WaitForExit(10000);
            Directory.Delete(Folder, true);
        }

        public string File(params string[] parts)
        {
            return Path.Combine(new[] { Folder }.Concat(parts).ToArray());
        }

        /// <summary>The bodies of the mails sent to the address, oldest first.</summary>
        public List<string> Mails(string to)
        {
            return new DirectoryInfo(File("App_Data", "Mail")).GetFiles("*.eml").OrderBy(f => f.LastWriteTimeUtc)
                .Select(f => System.IO.File.ReadAllText(f.FullName)).Where(m => m.Contains("\nTo: " + to)).ToList();
        }

        public string LastPassword(string to)
        {
            return Regex.Match(Mails(to).Last(), @"Password: (\w+)").Groups[1].Value;
        }

        /// <summary>A new SuperAdmin password through the forgot-password form, read from its mail.</summary>
        public async Task<string> ResetAdminPassword()
        {
            Assert.Contains("Password details sent", await new Client().Post("Admin/Account/ForgotPassword", "Email", Admin));
            return AdminPassword = LastPassword(Admin);
        }

        public async Task<Client> SignIn(string email, string password)
        {
            var client = new Client();
            await client.Post("Admin/Account/LogOn", "Email", email, "Password", password, "RememberMe", "false");
            return client;
        }

        /// <summary>Adds a user through the admin's form; returns the password of its "New User" mail.</summary>
        public async Task<string> CreateUser(string firstName, string email)
        {
            await (await SignInAdmin()).Post("Admin/Users/CreateUser", "FirstName", firstName, "LastName", "Tester", "Email", email,
                "lstQualification[0].Qualification", "BSc", "lstQualification[0].Institute", "Uni", "lstUserExperiances[0].Company", "Acme",
                "lstUserExperiances[0].Designation", "Developer");
            return LastPassword(email);
        }

        public async Task<Client> SignInAdmin()
        {
            return await SignIn(Admin, AdminPassword ?? await ResetAdminPassword());
        }
    }

    /// <summary>A browser of the site: keeps cookies, follows redirects; Url is where the last answer came from.</summary>
    public class Client
    {
        public readonly CookieContainer Cookies = new CookieContainer();
        readonly HttpClient http;

        public Client()
        {
            http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies }) { BaseAddress = new Uri(Site.Base), Timeout = TimeSpan.FromMinutes(3) };
        }
        public string Url;

        public async Task<string> Send(HttpRequestMessage request)
        {
            var response = await http.SendAsync(request);
            Url = response.RequestMessage.RequestUri.PathAndQuery;
            return await response.Content.ReadAsStringAsync();
        }

        public Task<string> Get(string path)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, path));
        }

        /// <summary>Posts the form fields given as name, value, name, value...</summary>
        public Task<string> Post(string path, params string[] fields)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < fields.Length; i += 2) pairs.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
            return Send(new HttpRequestMessage(HttpMethod.Post, path) { Content = new FormUrlEncodedContent(pairs) });
        }

        public Task<byte[]> Bytes(string path)
        {
            return http.GetByteArrayAsync(path);
        }
    }
}
