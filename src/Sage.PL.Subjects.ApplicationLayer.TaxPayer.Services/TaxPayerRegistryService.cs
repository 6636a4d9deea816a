using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Sage.PL.Subjects.Interfaces.TaxPayer.DTO;
using Sage.PL.Subjects.Interfaces.TaxPayer.Services;

namespace Sage.PL.Subjects.ApplicationLayer.TaxPayer.Services
{
    /// <summary>
    /// Client of the public tax payer registry. Its address (app setting "TaxPayerRegistryAddress") and the folder of the
    /// day's flat files ("TaxPayerRegistryFlatFileFolder") come from the program's configuration.
    /// </summary>
    public class TaxPayerRegistryService : ITaxPayerRegistryService
    {
        #region Properties

        private string Address => ConfigurationManager.AppSettings["TaxPayerRegistryAddress"].TrimEnd('/') + "/";

        private string FlatFileFolder => ConfigurationManager.AppSettings["TaxPayerRegistryFlatFileFolder"];

        #endregion

        #region Operations

        public TaxPayerDataDTO SearchByNip(string nip, DateTime date)
        {
            var result = JObject.Parse(Download($"api/search/nip/{nip}?date={date:yyyy-MM-dd}"))["result"];
            var subject = result["subject"] as JObject;
            return new TaxPayerDataDTO
            {
                Nip = nip,
                ValidAt = date.Date,
                RequestId = (string)result["requestId"],
                Name = (string)subject?["name"],
                StatusVat = (string)subject?["statusVat"],
                Regon = (string)subject?["regon"],
                AccountNumbers = subject?["accountNumbers"]?.Select(a => (string)a).ToList() ?? new System.Collections.Generic.List<string>()
            };
        }

        public bool CheckNipAccount(string nip, string accountNo, DateTime date)
        {
            var result = JObject.Parse(Download($"api/check/nip/{nip}/bank-account/{Digits(accountNo)}?date={date:yyyy-MM-dd}"))["result"];
            return (string)result["accountAssigned"] == "TAK";
        }

        /// <summary>
        /// The day's flat file is fetched once into the folder and read from there afterwards. It lists hashes of
        /// day + NIP + account, put through SHA-512 as many times in all as its header says (the first time over that text).
        /// </summary>
        public bool CheckNipAccountInFlatFile(string nip, string accountNo, DateTime date)
        {
            var day = date.ToString("yyyyMMdd");
            var path = Path.Combine(FlatFileFolder, day + ".json");
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(FlatFileFolder);
                File.WriteAllText(path, Download("flatfile/" + day));
            }

            var flatFile = JObject.Parse(File.ReadAllText(path));
            var hash = day + nip + Digits(accountNo);
            for (var i = int.Parse((string)flatFile["naglowek"]["liczbaTransformacji"]); i > 0; i--)
                hash = Sha512(hash);
            return flatFile["skrotyPodatnikowCzynnych"].Concat(flatFile["skrotyPodatnikowZwolnionych"]).Any(h => (string)h == hash);
        }

        /// <summary> The registry's answer; its error message (e.g. for a malformed NIP) is raised as an exception. </summary>
        private string Download(string relativeUrl)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                try
                {
                    return client.DownloadString(Address + relativeUrl);
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    using (var reader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                    {
                        var error = JObject.Parse(reader.ReadToEnd());
                        throw new InvalidOperationException($"Wykaz podatników VAT: {error["message"]} ({error["code"]})", ex);
                    }
                }
            }
        }

        private static string Digits(string accountNo)
        {
            return new string(accountNo.Where(char.IsDigit).ToArray());
        }

        private static string Sha512(string text)
        {
            using (var sha = SHA512.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        #endregion
    }
}
