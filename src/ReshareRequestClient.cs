using RalbeTec.Reshare.Models;

using log4net;

using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Flurl.Http.Configuration;
using Newtonsoft.Json;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using NullValueHandling = Flurl.NullValueHandling;

namespace RalbeTec.Reshare
{
    /// <summary>
    /// Places requests through the OpenURL listener and reads them back through the API.
    /// </summary>
    public class ReshareRequestClient : ReshareBaseClient
    {
        public Uri OpenUrlListener { get; private set; }
        public string OpenUrlTenant { get; private set; }

        public ReshareRequestClient(string baseUri, string openUrlListener, string okapiTenant, string openUrlTenant, string username, string password) :
            base(baseUri, okapiTenant, username, password)
        {
            _log.Debug("Initializing Reshare Request Client");
            OpenUrlListener = new Uri(openUrlListener);
            OpenUrlTenant = openUrlTenant;

            // The listener gets its own handlers with no token step, since it is called without
            // sign-in headers.
            FlurlHttp.ConfigureClient(openUrlListener, cli =>
                cli.Configure(settings =>
                {
                    settings.OnError = call =>
                    {
                        _log.Error($"Call to Reshare OpenURL Listener failed [{call.Request.Url}]: {call.Exception}");
                    };

                    settings.BeforeCallAsync = async (call) =>
                    {
                        _log.Debug($"Calling {call.Request.Verb} {call.Request.Url}.{Environment.NewLine}");

                        if (!string.IsNullOrWhiteSpace(call.RequestBody))
                        {
                            if (call.RequestBody?.IndexOf("password", StringComparison.OrdinalIgnoreCase) == -1)
                            {
                                _log.Debug("Body: " + call.RequestBody);
                            }
                        }
                    };
                })
                .WithHeaders(new
                {
                    Accept = "application/json",
                    User_Agent = _userAgent
                })
            );
        }

        /// <summary>
        /// Registers the resolver first so the DLLs loaded here can satisfy later binding requests
        /// by name.
        /// </summary>
        public static void LoadDependencies(string path)
        {
            _log.Info($"Loading libraries from {path}");
            // Removing before adding keeps repeated calls from registering the handler twice.
            AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            _log.Info("System.ValueTuple.dll");
            Assembly.LoadFrom(Path.Combine(path, "System.ValueTuple.dll"));
            _log.Info("Newtonsoft.Json.dll");
            Assembly.LoadFrom(Path.Combine(path, "Newtonsoft.Json.dll"));
            _log.Info("log4net.dll");
            Assembly.LoadFrom(Path.Combine(path, "log4net.dll"));
            _log.Info("Flurl.dll");
            Assembly.LoadFrom(Path.Combine(path, "Flurl.dll"));
            _log.Info("Flurl.Http.dll");
            Assembly.LoadFrom(Path.Combine(path, "Flurl.Http.dll"));
            _log.Info("Completed loading libraries");
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Matches either the simple name or the full display name against assemblies already
            // loaded.
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => String.Equals(a.GetName().Name, args.Name, StringComparison.OrdinalIgnoreCase) || String.Equals(a.GetName().FullName, args.Name, StringComparison.OrdinalIgnoreCase));

            if (assembly != null)
            {
                return assembly;
            }

            _log.Warn("No match found for assembly " + args.Name + ".");
            return null;
        }

        public async Task<ReshareRequest> GetRequestDetailsAsync(string reshareRequestId)
        {
            _log.Debug($"[GetRequestDetailsAsync]");
            // Intentionally adding a wait inside this function to allow the OpenURL call
            // to finish; previously, we waited at a global level, so waits on one call
            // affected all calls.
            // The 'wait' is wrapped inside an 'ExecuteWithRetries function so if the data
            // isn't immediately available it will wait for up to 3 times for the data to show
            // in the Okapi API in case there's some kind of lag or delay; started at
            // 0.3 seconds, then 0.6, then 1.2.
            try
            {
                return await ExecuteWithRetries<ReshareRequest>(
                    async () =>
                    {
                        var jsonResult = await BaseUri.AppendPathSegments("rs", "patronrequests", reshareRequestId).GetStringAsync();
                        // Serialises deserialisation across threads by locking a shared static
                        // object.
                        lock (JsonConvert.Null)
                        {
                            return JsonConvert.DeserializeObject<ReshareRequest>(jsonResult);
                        }
                    },
                    response => response != null && response.Hrid != null ? (responseValid: true, null) : (responseValid: false, "HRID is null."));
            }
            catch (AggregateException ex)
            {
                // Only the aggregated retry failure is wrapped; other exceptions pass through as
                // they are.
                throw new ApplicationException($"Error retrieving request details for Reshare request {reshareRequestId}.", ex);
            }
        }

        public ReshareRequest GetRequestDetails(string reshareRequestId) =>
            Task.Run(() => GetRequestDetailsAsync(reshareRequestId)).GetAwaiter().GetResult();

        public async Task<ReshareRequest> GetRequestDetailsByLocalIdAsync(string localId)
        {
            var requestList = await BaseUri.AppendPathSegments("rs", "patronrequests")
                .SetQueryParams(new
                {
                    match = "hrid",
                    stats = "true",
                    term = localId
                }, NullValueHandling.Ignore)
                .GetJsonAsync<ReshareSearchRequestList>();

            // Returns null when no request matches the local id.
            return requestList.Results.FirstOrDefault();
        }

        public ReshareRequest GetRequestDetailsByLocalId(string localId) =>
            Task.Run(() => GetRequestDetailsByLocalIdAsync(localId)).GetAwaiter().GetResult();

        public async Task<ReshareSearchRequestList> GetRequestsByStateCodeAsync(string stateCode, DateTime? updatedSince = default, int count = 10000, int start = 0)
        {
            if (updatedSince == null)
            {
                // A missing date becomes 2000-01-01, so the filter keeps nearly every request.
                updatedSince = DateTime.Parse("2000-01-01");
            }

            var result = new ReshareSearchRequestList() { Results = new List<ReshareRequest>() };

            // Pages of 100; e.g. start 0, count 250 asks for 100, 100, then 50.
            for (var offset = start; offset < start + count; offset += 100)
            {
                var perPageCount = Math.Min(100, (count + start) - offset);

                var url = BaseUri.AppendPathSegments("rs", "patronrequests")
                                .SetQueryParams(new
                                {
                                    filters = "isRequester==true",
                                    perPageCount,
                                    offset,
                                    sortBy = "dateCreated;desc",
                                    stats = "true"
                                }, NullValueHandling.Ignore);

                //Filters need to be added using the Query extension to emit the same param name multiple times
                url.QueryParams.Add("filters", $"state.code=={stateCode}", isEncoded: false, NullValueHandling.Ignore);
                url.QueryParams.Add("filters", $"lastUpdated>{updatedSince.Value.ToString("yyyy-MM-dd")}", isEncoded: false, NullValueHandling.Ignore);

                var queryResult = JsonConvert.DeserializeObject<ReshareSearchRequestList>(await url.GetStringAsync());

                result.Results.AddRange(queryResult.Results);

                // A short page means no more data, so paging stops early.
                if (queryResult.Results.Count < perPageCount)
                {
                    break;
                }
            }

            return result;
        }

        public ReshareSearchRequestList GetRequestsByStateCode(string stateCode, DateTime? updatedSince = default, int count = 10000, int start = 0) =>
            Task.Run(() => GetRequestsByStateCodeAsync(stateCode, updatedSince, count, start)).GetAwaiter().GetResult();

        public async Task<ReshareRequest> CreateReshareRequestAsync(string patronId, string pickupLocation, string instanceId, string itemTitle)
        {
            _log.Debug($"[CreateReshareRequestAsync]");
            // Signs in up front so the follow-up detail fetch has a token.
            await Authenticate(null);

            var response = await OpenUrlListener.AppendPathSegments(OpenUrlTenant)
                .SetQueryParam("svc_id", "json", false, NullValueHandling.Ignore)
                .SetQueryParam("req_id", patronId, false, NullValueHandling.Ignore)
                .SetQueryParam("svc.pickupLocation", pickupLocation, false, NullValueHandling.Ignore)
                .SetQueryParam("rft_id", instanceId, false, NullValueHandling.Ignore)
                .SetQueryParam("rft.title", itemTitle, false, NullValueHandling.Ignore)
                .GetJsonAsync<RequestCreationResponse>();

            // If Message is null it is probably the case that the response was of the following form:
            //      {"records":[],"status":{"type":"FULL","uri":"http://localhost/","label":"success"}}
            // Currently, this is the evidence that no new request was created.
            if (response.Message == null)
            {
                throw new ApplicationException("Unable to retrieve new Reshare request.");
            }

            try
            {
                return await GetRequestDetailsAsync(response.Message.Id);
            }
            catch (ReshareException rex)
            {
                // The id set on the exception comes from response.ReshareRequest, not
                // response.Message.
                rex.RequestId = response.ReshareRequest.Id;
                throw;
            }
            catch (Exception ex)
            {
                // Wrap the exception so we can include the request ID that was created.
                throw new ReshareException("An error occurred retrieving request information", ex) { RequestId = response.ReshareRequest.Id };
            }
        }

        public ReshareRequest CreateReshareRequest(string patronId, string pickupLocation, string instanceId, string itemTitle)
        {
            _log.Debug($"[CreateReshareRequest]");
            return Task.Run(() => CreateReshareRequestAsync(patronId, pickupLocation, instanceId, itemTitle)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Runs once at once, then once after each delay in retryDelays; fails with every collected
        /// error only if no try is valid.
        /// </summary>
        private async Task<T> ExecuteWithRetries<T>(Func<Task<T>> functionToExecute, Func<T, (bool responseValid, string failureReason)> responseValidator = null, int[] retryDelays = null)
        {
            // Default to retries with a wait state between each; this is for cases in which the OpenURL listener takes
            // a second to receive a request and send a response. If the API is called immediately after the OpenURL, the
            // request often won't yet have synced. So, here we'll wait for up to 3 times, ending with a 1.2-second delay.
            retryDelays = retryDelays ?? new int[] { 300, 600, 1200 };
            List<Exception> exceptions = new List<Exception>();
            // The Concat allows us to add in a single 0-length first delay FIRST - THEN iterate through the remainder
            // of the array (containing delays in milliseconds).
            foreach (int retryDelay in (new int[] { 0 }).Concat(retryDelays))
            {
                try
                {
                    await Task.Delay(retryDelay);
                    T response = await functionToExecute();
                    // If we don't have a function to validate the response, just return it.
                    // If there is a function and it determines the response valid, return it.
                    if (responseValidator == null)
                    {
                        return response;
                    }
                    else
                    {
                        var validation = responseValidator(response);
                        if (!validation.responseValid)
                        {
                            // An invalid response is kept as an error so the final
                            // AggregateException explains every try.
                            exceptions.Add(new ApplicationException(validation.failureReason));
                            continue;
                        }
                        else
                        {
                            return response;
                        }
                    }
                }
                catch (Exception e)
                {
                    exceptions.Add(e);
                }
            }

            // We didn't get returned at any point, so something went wrong. Throw.
            throw new AggregateException(exceptions);
        }
    }
}
