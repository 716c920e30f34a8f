/*
 * Searches ReShare inventory through its GraphQL endpoint and returns the id and title of
 * instances that have a lendable holding. Each public query builds a query term from a template,
 * fills it into one fixed JSON body and posts it. The sign-in and token headers come from the
 * hooks registered by the base class. Each async method has a blocking twin that runs it on the
 * thread pool and waits for the result.
 */
using RalbeTec.Reshare.Models;

using log4net;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;

namespace RalbeTec.Reshare
{
    public class ReshareSearchClient : ReshareBaseClient
    {
        /// <summary>
        /// A JSON request body. {QueryString} lands inside a JSON string, so whatever replaces it
        /// must already be JSON-escaped.
        /// </summary>
        private readonly string _baseGraphQl = "{\"query\":\"query($query:String) { instance_storage_instances(query: $query) { totalRecords instances{ id title holdingsRecords2 { illPolicy { id name } } } } }\",\"variables\":{\"query\":\"{QueryString}\"}}";
        /// <summary>
        /// Each \" in these templates decodes to a plain quote once the JSON body is parsed. For
        /// example, isbn=\"123\" becomes isbn="123" in the query.
        /// </summary>
        private readonly string _isbnQuery = "isbn=\\\"{ISBN}\\\"";
        private readonly string _issnQuery = "identifiers=\\\"{ISSN}\\\"";
        private readonly string _oclcQuery = "identifiers=\\\"{OclcNumber}\\\"";
        /// <summary>
        /// A * follows each value. With the default empty author and year, those two terms reduce
        /// to a bare * inside quotes.
        /// </summary>
        private readonly string _bibQuery = "title=\\\"{Title}*\\\" and contributors=\\\"{Author}*\\\" and dateOfPublication=\\\"{Year}*\\\"";

        public ReshareSearchClient(string baseUri, string okapiTenant, string username, string password) :
            base(baseUri, okapiTenant, username, password)
        {
        }

        // Escapes a value for a quoted query term that is itself embedded in a JSON string.
        private static string EscapeQueryValue(string value) =>
            value?.Replace("\\", "\\\\\\\\").Replace("\"", "\\\\\\\"");

        private async Task<List<ReshareSearchResult>> QueryByQueryStringAsync(string queryString)
        {
            _log.Debug($"Executing GraphQl query with querystring {queryString}");

            // Plain string substitution fills the template. A value such as a"b needs
            // EscapeQueryValue to become a\\\"b, which JSON decodes back to a\"b in the query.
            var body = new StringContent(_baseGraphQl.Replace("{QueryString}", queryString), Encoding.UTF8, "application/json");

            // The raw reply text is read and parsed with Newtonsoft.Json into SearchResponse.
            var response = JsonConvert.DeserializeObject<SearchResponse>(await (await BaseUri.AppendPathSegment("graphql")
                .WithHeader("Content-Type", "application/json")
                .PostAsync(body)).ResponseMessage.Content.ReadAsStringAsync());

            _log.Debug($"Total results found: {response.Data.InstanceStorageInstances.TotalRecords}");

            // A null instance list returns null rather than an empty list. A holding with no ILL
            // policy compares as not equal, so an instance with none named "Will lend", in any
            // case, is dropped.
            return response.Data.InstanceStorageInstances.Instances?
                .Where(i => i.HoldingsRecords2.Any(h => String.Equals(h.IllPolicy?.Name, "Will lend", StringComparison.OrdinalIgnoreCase)))
                .Select(r => new ReshareSearchResult
                {
                    Id = r.Id,
                    Title = r.Title
                }).ToList();
        }

        private List<ReshareSearchResult> QueryByQueryString(string queryString) => 
            Task.Run(() => QueryByQueryStringAsync(queryString)).GetAwaiter().GetResult();

        /// <summary>
        /// Stripping everything except digits and X leaves an 8-character value for an ISSN. For
        /// example, "0317-8471" becomes "03178471", and Insert(4, "-") restores "0317-8471". A 10-
        /// or 13-character value is treated as an ISBN, for example "978-0-306-40615-7" becomes
        /// "9780306406157".
        /// </summary>
        public async Task<List<ReshareSearchResult>> QueryByIsxnAsync(string isxn)
        {
            // Drop all non-digits/X
            var normalizedIsxn = Regex.Replace(isxn, "[^0-9Xx]", "");
            _log.Debug($"Normalizing ISXN");

            //Query must inject hyphen, constructing back to original ISSN value
            if (normalizedIsxn.Length == 8)
            {
                _log.Debug("Appears to be an ISSN. Querying ISSN.");
                return await QueryByQueryStringAsync(_issnQuery.Replace("{ISSN}", normalizedIsxn.Insert(4, "-")));
            }

            if (normalizedIsxn.Length == 10 || normalizedIsxn.Length == 13)
            {
                _log.Debug($"Appears to be an ISBN. Querying ISBN.");
                return await QueryByQueryStringAsync(_isbnQuery.Replace("{ISBN}", normalizedIsxn));
            }

            // Any other length, including an empty input, returns null and sends no query.
            _log.Warn("Invalid ISXN. Query will not be executed.");
            return null;
        }

        public List<ReshareSearchResult> QueryByIsxn(string isxn) =>
            Task.Run(() => QueryByIsxnAsync(isxn)).GetAwaiter().GetResult();

        /// <summary>
        /// The OCLC number is matched against the same identifiers field as an ISSN.
        /// </summary>
        public async Task<List<ReshareSearchResult>> QueryByOclcNumberAsync(string oclcNumber) =>
            await QueryByQueryStringAsync(_oclcQuery.Replace("{OclcNumber}", EscapeQueryValue(oclcNumber)));

        public List<ReshareSearchResult> QueryByOclcNumber(string oclcNumber) =>
            Task.Run(() => QueryByOclcNumberAsync(oclcNumber)).GetAwaiter().GetResult();

        /// <summary>
        /// Title, author and year are each escaped separately before being placed into the
        /// bibliographic template.
        /// </summary>
        public async Task<List<ReshareSearchResult>> QueryByBibInfoAsync(string title, string author = "", string year = "") =>
            await QueryByQueryStringAsync(
                _bibQuery
                .Replace("{Title}", EscapeQueryValue(title))
                .Replace("{Author}", EscapeQueryValue(author))
                .Replace("{Year}", EscapeQueryValue(year))
            );

        public List<ReshareSearchResult> QueryByBibInfo(string title, string author = "", string year = "") =>
            Task.Run(() => QueryByBibInfoAsync(title, author, year)).GetAwaiter().GetResult();
    }
}
