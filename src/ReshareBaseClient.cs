/*
 * Shared base for the ReShare clients. It registers Flurl settings for the client serving the base
 * URI: request and response logging, the Accept, User-Agent and tenant headers, and a before-call
 * hook that signs in lazily. The Okapi token sits in one instance field shared by every call. A
 * 401 in the error hook clears it, so the next call signs in again through authn/login. Subclasses
 * may also invoke Authenticate with a null call to sign in ahead of a request.
 */
using log4net;

using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Flurl.Http.Configuration;
using Newtonsoft.Json;

namespace RalbeTec.Reshare
{
    public abstract class ReshareBaseClient
    {
        private const string TokenHeaderName = "x-okapi-token";
        private const string TenantHeaderName = "x-okapi-tenant";
        /// <summary>
        /// Null or empty means a sign-in is needed. The login reply fills it through TryGetFirst,
        /// and a 401 response resets it.
        /// </summary>
        private string _okapiToken;

        public Uri BaseUri { get; private set; }
        public string OkapiTenant { get; private set; }
        /// <summary>
        /// The lambda captures the username and password, so the credentials live only in this
        /// closure and not in fields.
        /// </summary>
        protected Func<FlurlCall, Task> Authenticate { get; private set; }

        protected static readonly ILog _log = LogManager.GetLogger(typeof(ReshareBaseClient));
        protected static readonly string _userAgent = string.Concat("RalbeTec/Reshare_", Assembly.GetExecutingAssembly().GetName().Version.ToString(3));

        public ReshareBaseClient(string baseUri, string okapiTenant, string username, string password)
        {
            _log.Info($"Init Reshare Base Client");
            BaseUri = new Uri(baseUri);
            OkapiTenant = okapiTenant;

            _log.Info($"Configure Client");
            Authenticate = async (call) =>
            {
                await EnsureOkapiTokenAsync(call, username, password);
            };

            // The settings are keyed by the base URI string. Requests built from BaseUri,
            // including the login POST, pass through these hooks.
            FlurlHttp.ConfigureClient(baseUri, cli =>
                cli.Configure(settings =>
                {
                    settings.OnError = call =>
                    {
                        _log.Error($"Call to Reshare API failed [{call.Request.Url}]: {call.Exception}");

                        // With no response, no HTTP reply arrived at all, for example when the
                        // host is unreachable.
                        if (call.Response == null)
                        {
                            _log.Error("Unable to retrieve authentication response from server. Please confirm that your base URI is correct.");
                        }
                        else
                        {
                            // If the okapi token is expired or otherwise invalid, 401 will be thrown and we'll have to re-auth at the next call
                            if (call.Response.StatusCode == 401)
                            {
                                _log.Debug("Invalid Okapi Token. Must re-authenticate.");
                                // Only the token is cleared. The failing call is not repeated
                                // here; the next call's before-hook signs in again.
                                _okapiToken = null;
                            }
                        }
                    };

                    // Runs before each request. It logs first and authenticates last, so the
                    // header dump shows the headers as they were before any new token is attached.
                    settings.BeforeCallAsync = async (call) =>
                    {
                        _log.Debug($"Calling {call.Request.Verb} {call.Request.Url}.{Environment.NewLine}");

                        if (!string.IsNullOrWhiteSpace(call.RequestBody))
                        {
                            // Any body containing "password", in any case, is left out of the log;
                            // this covers the login body.
                            if (call.RequestBody?.IndexOf("password", StringComparison.OrdinalIgnoreCase) == -1)
                            {
                                _log.Debug("Body: " + call.RequestBody);
                            }
                        }

                        _log.Debug("ReshareBaseClient Headers:");
                        foreach (var (name, value) in call.Request.Client.Headers)
                        {
                            // The token header value is masked in the log.
                            _log.Debug(name + ":" + (string.Equals(name, TokenHeaderName, StringComparison.OrdinalIgnoreCase) ? "********" : value));
                        }

                        //call authentication delegate
                        await Authenticate(call);
                    };

                    settings.AfterCallAsync = async (call) =>
                    {
                        // A call that failed without a reply has no body to read.
                        if (call.Response == null)
                        {
                            return;
                        }

                        var response = await call.Response.GetStringAsync();
                        // Response bodies containing "password" are not logged.
                        if (response.IndexOf("password", StringComparison.OrdinalIgnoreCase) == -1)
                        {
                            _log.Debug("ReShare response received:");
                            _log.Debug(response);
                        }
                    };
                })
                .WithHeaders(new
                {
                    Accept = "application/json",
                    User_Agent = _userAgent
                })
                .WithHeader(TenantHeaderName, OkapiTenant)
            );
        }

        /// <summary>
        /// Signs in only when no token is held; with a call, the token is put on that call and its
        /// client as a header.
        /// </summary>
        private async Task EnsureOkapiTokenAsync(FlurlCall call, string username, string password)
        {
            // Only perform auth if there is no _okapiToken.
            if (string.IsNullOrEmpty(_okapiToken))
            {
                // If we're in a call but it's not the auth call, attempt to authenticate.
                if (call == null || !call.Request.Url.ToString().Equals(BaseUri.AppendPathSegment("authn/login").ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                    // The URL check above skips the login request itself. That request passes
                    // through the same before-hook, so without the check sign-in would call itself
                    // again.
                    try
                    {
                        var postResult = await BaseUri.AppendPathSegment("authn/login").PostJsonAsync(new
                        {
                            username,
                            password
                        });
                        // The out argument writes straight into _okapiToken. A 201 reply without
                        // the token header leaves it unset and falls through to the throw.
                        if (postResult.StatusCode == 201 && postResult.Headers.TryGetFirst(TokenHeaderName, out _okapiToken))
                        {
                            _log.Debug($"Access token acquired for {BaseUri}/{OkapiTenant}/{username}");
                            // With a null call, as in a sign-in started ahead of a request, the
                            // token is only stored. Later calls pick it up through the branch
                            // below.
                            if (call != null)
                            {
                                // The call copied the client's headers before this handler ran, so
                                // a stale token on it is replaced as well.
                                call.Request.Client.WithHeader(TokenHeaderName, _okapiToken);
                                call.Request.WithHeader(TokenHeaderName, _okapiToken);
                            }
                        }
                        else
                        {
                            // This exception is caught just below, logged and rethrown like any
                            // other failure.
                            throw new ReshareException($"ReShare authentication failed: {postResult.StatusCode} {postResult.ResponseMessage}");
                        }
                    }
                    catch(Exception ex)
                    {
                        _log.Error($"ReShare authentication failed: {ex.Message}");
                        _log.Debug(ex);
                        // The bare throw keeps the original stack. The error leaves the
                        // before-hook and reaches the code that made the request.
                        throw;
                    }
                }
            }
            // If we have the token, no need to authenticated per request, just add the token and call away!
            else if (!string.IsNullOrEmpty(_okapiToken) && call != null)
            {
                // The held token is set as a header on the shared client. A null call skips this
                // branch.
                call.Request.Client.WithHeader(TokenHeaderName, _okapiToken);
            }
        }
    }
}
