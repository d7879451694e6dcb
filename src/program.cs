/*
 * Finds listings in twelve regional active and inactive tables whose photo_urls holds more than
 * two characters. It blanks that column in both the matching regional table and the listing table,
 * then mails an HTML report of what was cleared. Main runs one union query through executeSQL,
 * then issues two parameterized updates per returned row through the same helper, building the
 * report as it goes. executeSQL opens a fresh connection per call and returns each row as a map of
 * lowercased column names to string values, keyed by row index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Mail;
using MySql.Data.MySqlClient;
namespace VeldaRix
{
    class Program
    {
        static void Main(string[] args)
        {

            string imgcheck_sql = @"
      select id,photo_urls,'active_DC' state from  listing_active_DC where length(photo_urls )>2
union select id,photo_urls,'active_DE' state from  listing_active_DE where length(photo_urls )>2
union select id,photo_urls,'active_WV' state from  listing_active_WV where length(photo_urls )>2
union select id,photo_urls,'active_MD' state from  listing_active_MD where length(photo_urls )>2
union select id,photo_urls,'active_PA' state from  listing_active_PA where length(photo_urls )>2
union select id,photo_urls,'active_VA' state from  listing_active_VA where length(photo_urls )>2
union select id,photo_urls,'inactive_DC' state from  listing_inactive_DC where length(photo_urls )>2
union select id,photo_urls,'inactive_DE' state from  listing_inactive_DE where length(photo_urls )>2
union select id,photo_urls,'inactive_WV' state from  listing_inactive_WV where length(photo_urls )>2
union select id,photo_urls,'inactive_MD' state from  listing_inactive_MD where length(photo_urls )>2
union select id,photo_urls,'inactive_PA' state from  listing_inactive_PA where length(photo_urls )>2
union select id,photo_urls,'inactive_VA' state from  listing_inactive_VA where length(photo_urls )>2
";
            // Rows are keyed 0, 1, 2…, so result[0] below is the first row; UNION also drops exact
            // duplicate id/photo_urls/state rows.
            Dictionary<int, Dictionary<string, string>> result = executeSQL(imgcheck_sql);
            if (result.Count > 0)
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("<table><tr>");
                // Header cells come from the first row's lowercased column names: id, photo_urls,
                // state.
                foreach (KeyValuePair<string, string> dataRow in result[0])
                {
                    sb.Append("<th>" + dataRow.Key + "</th>");
                }
                sb.Append("</tr>");

                int i = 0;
                foreach (KeyValuePair<int,Dictionary<string,string>> row in result)
                {
                    // The state value picks the source table, so 'inactive_PA' targets
                    // listing_inactive_PA; only the id is passed as a parameter.
                    executeSQL("update listing_" + row.Value["state"] + " set photo_urls='' where id=@id", new Dictionary<string, object> { { "@id", row.Value["id"] } });
                    executeSQL("update listing set photo_urls='' where id=@id", new Dictionary<string, object> { { "@id", row.Value["id"] } });

                    // Post-increment compares before counting, so rows 0 to 499 are shown (500
                    // rows), while every row is still updated and result.Count covers all of them.
                    if (i++ < 500)
                    {
                        sb.Append("<tr>");
                        foreach (KeyValuePair<string, string> dataRow in row.Value)
                        {
                            // Only text before the first comma is shown, so a photo_urls list
                            // appears as its first URL; id and state pass through whole.
                            sb.Append("<td>" + dataRow.Value.Split(new char[] { ',' })[0] + "</td>");
                        }
                        sb.Append("</tr>");
                    }
                }
                sb.Append("</table>");
                email_send("alerts@mailer.example", "JALLEVIK Alert!!", @"The JALLEVIK states images check found and removed the following " + result.Count + " images:<br/>" + sb.ToString());
            }
        }
        
        private static Dictionary<int,Dictionary<string,string>> executeSQL(string sql, Dictionary<string, object> parameters = null)
        {
            Console.WriteLine(sql);
            Dictionary<string,string> dataRow = null;

            // Settings come from the NEWHUBS_DB environment variable when set, otherwise from this
            // built-in string.
            string config = Environment.GetEnvironmentVariable("NEWHUBS_DB") ?? "server=203.0.113.10;uid=dbuser;password=YOUR_DB_PASSWORD;database=newhubs;Pooling=false;Allow Zero Datetime=true";
            MySqlConnection oConnection = new MySqlConnection(config);
            oConnection.Open();
            MySqlCommand oCommand = oConnection.CreateCommand();
            oCommand.CommandText = sql;
            // Zero removes the command time limit, so the large union query is never cut off.
            oCommand.CommandTimeout = 0;
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    oCommand.Parameters.AddWithValue(parameter.Key, parameter.Value);
                }
            }

            //use a MySqlDataReader
            MySqlDataReader oReader = oCommand.ExecuteReader();

            Dictionary<int, Dictionary<string, string>> ResultSet = new Dictionary<int, Dictionary<string, string>>();
            while (oReader.Read())
            {
                dataRow = new Dictionary<string, string>();
                // The current count becomes the key, giving consecutive indexes from 0; update
                // statements return no rows and yield an empty map.
                ResultSet.Add(ResultSet.Count, dataRow);
                for (int i = 0; i < oReader.FieldCount; ++i)
                {
                    // Lowercasing fixes the keys Main looks up; a repeated column name would make
                    // Add throw.
                    string field = oReader.GetName(i).ToLower();
                    // Every value becomes a string, with any line-break style turned into an HTML
                    // break for the mailed report.
                    string data = oReader.GetValue(i).ToString().Replace("\r\n", "<br/>").Replace("\n", "<br/>").Replace("\r", "<br/>");
                    dataRow.Add(field, data);
                }
            }

            oReader.Close();
            oConnection.Close();

            return ResultSet;
        }

        private static void email_send(string to, string subject, string body)
        {
            MailMessage mail = new MailMessage();
            SmtpClient SmtpServer = new SmtpClient(Environment.GetEnvironmentVariable("SMTP_HOST") ?? "smtp.gmail.com");
            mail.From = new MailAddress("alerts@mailer.example");
            mail.To.Add(to);
            mail.Subject = subject;
            mail.Body = body;

            mail.IsBodyHtml = true;
            // Falls back to 587 when SMTP_PORT is unset; a non-numeric value makes int.Parse throw
            // before sending.
            SmtpServer.Port = int.Parse(Environment.GetEnvironmentVariable("SMTP_PORT") ?? "587");
            SmtpServer.Credentials = new NetworkCredential("alerts@mailer.example", "YOUR_SMTP_PASSWORD");
            SmtpServer.EnableSsl = true;
            SmtpServer.Send(mail);

        }
    }
}
