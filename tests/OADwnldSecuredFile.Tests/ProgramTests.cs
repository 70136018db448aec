/*
 * Tests call the program's non-public static Main through reflection. Main runs against a loopback
 * HttpListener that serves one canned response. Each run checks the return code, the log text
 * appended during that run, and the contents of OACV.xml. The success case checks the XML layout,
 * including decimals written with a dot under a comma-decimal culture. The failure cases check
 * that Main returns -1, logs a message, and leaves an existing OACV.xml as it was.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace OADwnldSecuredFile.Tests
{
    // One class, so the tests never write OACV.xml and OAdmin_log.txt at the same time.
    public class ProgramTests
    {
        static readonly string Xml = AppDomain.CurrentDomain.BaseDirectory + "OACV.xml";
        static readonly string Log = AppDomain.CurrentDomain.BaseDirectory + "OAdmin_log.txt";

        // Runs the program's Main against a loopback server that answers one request with status and body.
        static int RunAgainst(int status, string body, out string url, out string logged)
        {
            // Binding to port 0 lets the OS pick a free port, which is read back and then released
            // so HttpListener can claim it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = $"http://127.0.0.1:{port}/PublicApi/GetExchangeRates";
            // Records the log's current size so later assertions see only what this run adds; a
            // missing log counts as size 0.
            long logStart = File.Exists(Log) ? new FileInfo(Log).Length : 0;

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                // GetContext blocks until Main's request arrives, so the server runs on another
                // task while Main runs on this thread.
                var answer = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                });
                var main = typeof(CurrencyBankIsraelList).Assembly.GetType("OADwnldSecuredFile.Program")
                    .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                // The string array goes inside an object array so Invoke passes it as Main's
                // single args parameter.
                int code = (int)main.Invoke(null, new object[] { new[] { url } });
                // Waiting makes sure the response was sent and rethrows any failure from the
                // server task.
                answer.Wait();
                logged = File.ReadAllText(Log).Substring((int)logStart);
                return code;
            }
        }

        [Fact]
        public void DownloadsRatesAndWritesOacvXml()
        {
            string json = "{\"exchangeRates\":[" +
                "{\"key\":\"USD\",\"currentExchangeRate\":3.698,\"currentChange\":-0.014,\"unit\":1,\"lastUpdate\":\"2026-12-11T00:00:00\"}," +
                "{\"key\":\"CNY\",\"currentExchangeRate\":0.5117,\"currentChange\":0.0015,\"unit\":10,\"lastUpdate\":\"2026-12-10T00:00:00\"}]}";
            // A machine whose regional format writes decimals with a comma.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");

            Assert.Equal(0, RunAgainst(200, json, out string url, out string logged));

            Assert.Contains("OADwnldSecuredFile: Downloading Currency: " + url, logged);
            string xml = File.ReadAllText(Xml);
            // The expected date is USD's lastUpdate with the time dropped.
            Assert.Contains("\t<LAST_UPDATE>2026-12-11</LAST_UPDATE>", xml);
            Assert.Contains("\t<CURRENCY>\n\t\t<NAME>Dollar</NAME>\n\t\t<UNIT>1</UNIT>\n\t\t<CURRENCYCODE>USD</CURRENCYCODE>\n" +
                "\t\t<COUNTRY>USA</COUNTRY>\n\t\t<RATE>3.698</RATE>\n\t\t<CHANGE>-0.014</CHANGE>\n\t</CURRENCY>", xml);
            // CNY is expected with empty NAME and COUNTRY, and its unit of 10 and rate appear
            // exactly as in the JSON.
            Assert.Contains("\t<CURRENCY>\n\t\t<NAME></NAME>\n\t\t<UNIT>10</UNIT>\n\t\t<CURRENCYCODE>CNY</CURRENCYCODE>\n" +
                "\t\t<COUNTRY></COUNTRY>\n\t\t<RATE>0.5117</RATE>\n\t\t<CHANGE>0.0015</CHANGE>\n\t</CURRENCY>", xml);
        }

        [Fact]
        public void FailureLogsMessageReturnsMinusOneAndKeepsPreviousXml()
        {
            // This seed content lets each failing run show that the file was not overwritten.
            File.WriteAllText(Xml, "previous rates");

            Assert.Equal(-1, RunAgainst(500, "", out _, out string logged));
            Assert.Contains("(500)", logged);
            Assert.Equal("previous rates", File.ReadAllText(Xml));

            Assert.Equal(-1, RunAgainst(200, "not json", out _, out logged));
            Assert.Contains("Unexpected character", logged);
            Assert.Equal("previous rates", File.ReadAllText(Xml));

            // A well-formed reply with no rates is also treated as a failure.
            Assert.Equal(-1, RunAgainst(200, "{\"exchangeRates\":[]}", out _, out _));
        }
    }
}
