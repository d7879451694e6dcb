/*
 * End-to-end tests that empty the newhubs schema, seed listings with photo lists, run the built
 * program as its own process, then check the database and the mail it leaves in the maildir. xUnit
 * builds a new instance per test, so the constructor's wipe runs before each test. Seed writes
 * every row to both the named table and listing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;
using Xunit;

namespace VeldaRix.Tests
{
    // Runs the built program against the services that stubs/services.sh starts and exports.
    public class ImagesCheckTests
    {
        /// <summary>
        /// Opens a fresh connection on every call. For insert and delete the result is ignored, and
        /// group_concat over no matching rows comes back as DBNull.
        /// </summary>
        static object Scalar(string sql, params (string, object)[] parameters)
        {
            using var connection = new MySqlConnection(Environment.GetEnvironmentVariable("NEWHUBS_DB"));
            connection.Open();
            using var command = new MySqlCommand(sql, connection);
            foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value);
            return command.ExecuteScalar();
        }

        static void Seed(string table, int id, string photoUrls)
        {
            Scalar("insert into " + table + " values (@id, @photo_urls)", ("@id", id), ("@photo_urls", photoUrls));
            Scalar("insert into listing values (@id, @photo_urls)", ("@id", id), ("@photo_urls", photoUrls));
        }

        public ImagesCheckTests()
        {
            var tables = (string)Scalar("select group_concat(table_name) from information_schema.tables where table_schema='newhubs'");
            foreach (var table in tables.Split(',')) Scalar("delete from " + table);
        }

        static string[] RunAndCollectNewMail()
        {
            var newMail = Path.Combine(Environment.GetEnvironmentVariable("MAILDIR"), "new");
            var before = Directory.GetFiles(newMail);
            var start = new ProcessStartInfo("dotnet", "VeldaRix.dll") { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true };
            using var program = Process.Start(start);
            // Output is read to the end before WaitForExit, so a full stdout pipe cannot block the
            // child process.
            program.StandardOutput.ReadToEnd();
            program.WaitForExit();
            Assert.Equal(0, program.ExitCode);
            // Diffing against the earlier snapshot leaves out mail from previous runs.
            return Array.FindAll(Directory.GetFiles(newMail), file => Array.IndexOf(before, file) < 0);
        }

        [Fact]
        public void ClearsFoundPhotosEverywhereAndMailsReportOfFirst500()
        {
            Seed("listing_active_DC", 1, "a.jpg,b.jpg");
            for (int id = 2; id <= 300; id++) Seed("listing_active_DC", id, "p" + id + ".jpg");
            for (int id = 301; id <= 600; id++) Seed("listing_inactive_VA", id, "p" + id + ".jpg");
            // The "[]" value is expected to survive the run unchanged, as the check on
            // listing_active_PA shows.
            Seed("listing_active_PA", 601, "[]");

            var mail = RunAndCollectNewMail();

            Assert.Equal("601", Scalar("select group_concat(id) from listing where photo_urls<>''"));
            Assert.Equal(DBNull.Value, Scalar("select group_concat(id) from listing_active_DC where photo_urls<>''"));
            Assert.Equal(DBNull.Value, Scalar("select group_concat(id) from listing_inactive_VA where photo_urls<>''"));
            Assert.Equal("[]", Scalar("select photo_urls from listing_active_PA where id=601"));
            // Removes quoted-printable soft line breaks so wrapped table rows match as whole
            // strings. Assert.Single also requires exactly one new mail.
            var body = File.ReadAllText(Assert.Single(mail)).Replace("=\r\n", "").Replace("=\n", "");
            Assert.Contains("found and removed the following 600 images", body);
            // The mail lists only 500 rows, although 600 images are reported removed.
            Assert.Equal(500, Regex.Matches(body, "<tr><td>").Count);
            Assert.Contains("<td>1</td><td>a.jpg</td><td>active_DC</td>", body);
        }

        [Fact]
        public void NothingFoundSendsNoMail()
        {
            // The constructor has emptied every table, so the run finds nothing to report.
            Assert.Empty(RunAndCollectNewMail());
        }
    }
}
