/*
 * Downloads a JSON list of exchange rates over HTTPS, from the Bank of Israel public API or from
 * an address passed as the first argument, and rewrites it as an XML file named OACV.xml beside
 * the executable. Main does all the work in order: it sets the culture, downloads, deserializes
 * into CurrencyBankIsraelList, writes one CURRENCY element per entry, then swaps the finished file
 * into place. Each CURRENCY element's NAME and COUNTRY text comes from the two key lookups, and
 * its indentation comes from AddTab. Every step logs through WriteToLog, and any exception ends
 * the run with exit code -1 instead of 0.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace OADwnldSecuredFile
{
    /// <summary>
    /// One entry of the JSON exchangeRates array; Json.NET fills these properties by name during
    /// deserialization.
    /// </summary>
    public struct CurrencyBankIsrael
    {
        public string key { get; set; }                  // presents the currency key
        public decimal currentExchangeRate { get; set; }
        public decimal currentChange { get; set; }       // presents the difference of two days (if the change is negative – it will appear with minus)
        public int unit { get; set; }
        public DateTime lastUpdate { get; set; }
    }

    /// <summary>
    /// Root object of the downloaded JSON; if the JSON has no exchangeRates member the list stays
    /// null and the later First() call throws into the catch.
    /// </summary>
    public struct CurrencyBankIsraelList
    {
        public List<CurrencyBankIsrael> exchangeRates { get; set; } // list of Currencies
    }

    class Program
    {
        /// <summary>
        /// The returned value is the process exit code: 0 after the XML is replaced, -1 after any
        /// logged exception.
        /// </summary>
        static int Main(string[] args)
        {
            // Both the UI culture and the current culture are set to invariant, so the decimal RATE
            // and CHANGE values and the dates are formatted the same on any machine.
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

            const string URL_CURRENCY_BANK = @"https://boi.org.il/PublicApi/GetExchangeRates";
            // An optional first argument gives another address to download from.
            string url = args.Length > 0 ? args[0] : URL_CURRENCY_BANK;

            try
            {
                // BaseDirectory ends with a directory separator, so plain concatenation yields a
                // path inside the program folder.
                string pathToSave = AppDomain.CurrentDomain.BaseDirectory + "OACV.xml";

                // Limits HTTPS connections to TLS 1.2 for every request this process makes through
                // ServicePointManager, including the WebClient download below.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.DefaultConnectionLimit = 9999;
                WriteToLog("Downloading Currency: " + url);

                using (var wc = new WebClient())
                {
                    string jsonToParse = wc.DownloadString(url);

                    CurrencyBankIsraelList exchangeRates = JsonConvert.DeserializeObject<CurrencyBankIsraelList>(jsonToParse);

                    // The rates are written to OACV.xml.tmp, which replaces OACV.xml only once it is
                    // whole, so any failure leaves the previous XML in place.
                    using (StreamWriter sourcewriter = new StreamWriter(pathToSave + ".tmp"))
                    {
                        sourcewriter.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>");
                        sourcewriter.WriteLine("<CURRENCIES>");

                        // The date comes from the first entry only; an empty list makes First()
                        // throw, which lands in the catch and returns -1.
                        sourcewriter.WriteLine(AddTab(1) + "<LAST_UPDATE>" + exchangeRates.exchangeRates.First().lastUpdate.ToString("yyyy-MM-dd") + "</LAST_UPDATE>");

                        foreach (var crncy in exchangeRates.exchangeRates)
                        {
                            sourcewriter.WriteLine(AddTab(1) + "<CURRENCY>");

                            // A key missing from the lookup table, or differing only in letter
                            // case such as "usd", yields an empty NAME element.
                            sourcewriter.WriteLine(AddTab(2) + "<NAME>" + GetNameByKey(crncy.key) + "</NAME>");

                            sourcewriter.WriteLine(AddTab(2) + $"<UNIT>{crncy.unit}</UNIT>");

                            sourcewriter.WriteLine(AddTab(2) + "<CURRENCYCODE>" + crncy.key + "</CURRENCYCODE>");

                            sourcewriter.WriteLine(AddTab(2) + "<COUNTRY>" + GetCountryByKey(crncy.key) + "</COUNTRY>");

                            // Because of the invariant culture, a rate such as 3.712 is written
                            // with a dot, never as 3,712.
                            sourcewriter.WriteLine(AddTab(2) + $"<RATE>{crncy.currentExchangeRate}</RATE>");
                            // A negative change keeps its sign, for example -0.015.
                            sourcewriter.WriteLine(AddTab(2) + $"<CHANGE>{crncy.currentChange}</CHANGE>");

                            sourcewriter.WriteLine(AddTab(1) + "</CURRENCY>");
                        }

                        sourcewriter.WriteLine("</CURRENCIES>");
                    }
                    // The third argument lets the move overwrite an existing OACV.xml; without it
                    // the second run would throw.
                    File.Move(pathToSave + ".tmp", pathToSave, true);
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged, so the log shows no stack trace.
                WriteToLog(e.Message);

                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Builds the indent by appending one tab per count: AddTab(2) gives two tabs, and zero or
        /// a negative count gives an empty string.
        /// </summary>
        private static string AddTab(int num)
        {
            string tabs = "";
            for (int i = 0; i < num; i++)
            {
                tabs += "\t";
            }
            return tabs;
        }

        /// <summary>
        /// Maps a currency code to a country label by exact, case-sensitive match; any other code
        /// returns an empty string.
        /// </summary>
        private static string GetCountryByKey(string key)
        {
            switch (key)
            {
                case "USD":
                    return "USA";
                case "AUD":
                    return "Australia";
                case "CAD":
                    return "Canada";
                case "EUR":
                    return "EMU";
                case "GBP":
                    return "Great Britain";
                case "JPY":
                    return "Japan";
                case "DKK":
                    return "Denmark";
                case "NOK":
                    return "Norway";
                case "LBP":
                    return "Lebanon";
                case "EGP":
                    return "Egypt";
                case "ZAR":
                    return "South Africa";
                case "SEK":
                    return "Sweden";
                case "CHF":
                    return "Switzerland";
                case "JOD":
                    return "Jordan";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Maps a currency code to its currency name by exact, case-sensitive match; several codes
        /// share a name, and any other code returns an empty string.
        /// </summary>
        private static string GetNameByKey(string key)
        {
            switch (key)
            {
                case "USD":
                    return "Dollar";
                case "AUD":
                    return "Dollar";
                case "CAD":
                    return "Dollar";
                case "EUR":
                    return "Euro";
                case "GBP":
                    return "Pound";
                case "JPY":
                    return "Yen";
                case "DKK":
                    return "krone";
                case "NOK":
                    return "krone";
                case "LBP":
                    return "Pound";
                case "EGP":
                    return "Pound";
                case "ZAR":
                    return "Rand";
                case "SEK":
                    return "Krona";
                case "CHF":
                    return "Franc";
                case "JOD":
                    return "Dinar";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Writes the line to the console and appends it to OAdmin_log.txt, opening and closing the
        /// file on each call. Under the invariant culture the "/" in the format stays a slash, so a
        /// message logged at 09:05 on 3 March reads 03/03/yyyy 09:05:00.000 with local time.
        /// </summary>
        private static void WriteToLog(string message)
        {
            string line = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + "   OADwnldSecuredFile: " + message;
            Console.WriteLine(line);
            using (StreamWriter logfile = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "OAdmin_log.txt", true))
            {
                logfile.WriteLine(line);
            }
        }
    }
}
