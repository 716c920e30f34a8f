/*
 * Runs one library call per process and prints its result. Main loads the dependencies first and
 * only then enters Run. Run reads its settings from the environment, falling back to local
 * defaults, and builds a search client and a request client that share URL, tenant, user and
 * password. It then picks the call from the first argument and writes the result as indented JSON.
 * Any exception inside the dispatch ends with its message on standard error and exit code 1.
 */
using System;
using Newtonsoft.Json;

namespace RalbeTec.Reshare.Example
{
    /// <summary>
    /// Does a host's part: loads the library's dependencies, creates its clients from the
    /// RESHARE_* environment variables and runs the job named by the first argument.
    /// </summary>
    public static class Program
    {
        private const string Usage = "usage: isxn <isbn-or-issn> | oclc <number> | bib <title> [author] [year] | create <patron> <pickup> <instanceId> <title> | get <id> | local <hrid> | state <code> [since yyyy-MM-dd] [count]";

        public static int Main(string[] args)
        {
            // This is done before Run is entered, so the assemblies in the base directory are
            // already loaded when Run, which uses the clients and JsonConvert, is compiled.
            ReshareRequestClient.LoadDependencies(AppDomain.CurrentDomain.BaseDirectory);
            return Run(args);
        }

        private static int Run(string[] args)
        {
            string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;
            // Missing positions give an empty string, so "bib Dune" searches with an empty author
            // and year instead of failing on the index.
            string Arg(int index) => args.Length > index ? args[index] : "";

            var url = Setting("RESHARE_URL", "http://localhost:9130/");
            var tenant = Setting("RESHARE_TENANT", "diku");
            var user = Setting("RESHARE_USER", "admin");
            var password = Setting("RESHARE_PASSWORD", "admin");
            var searchClient = new ReshareSearchClient(url, tenant, user, password);
            // The request client also takes the OpenURL listener URL and its own tenant, each with
            // a separate default.
            var requestClient = new ReshareRequestClient(url, Setting("RESHARE_OPENURL", "http://localhost:9131/"),
                tenant, Setting("RESHARE_OPENURL_TENANT", "diku"), user, password);

            try
            {
                object result;
                switch (Arg(0))
                {
                    case "isxn":
                        result = searchClient.QueryByIsxn(Arg(1));
                        break;
                    case "oclc":
                        result = searchClient.QueryByOclcNumber(Arg(1));
                        break;
                    case "bib":
                        result = searchClient.QueryByBibInfo(Arg(1), Arg(2), Arg(3));
                        break;
                    case "create":
                        result = requestClient.CreateReshareRequest(Arg(1), Arg(2), Arg(3), Arg(4));
                        break;
                    case "get":
                        result = requestClient.GetRequestDetails(Arg(1));
                        break;
                    case "local":
                        result = requestClient.GetRequestDetailsByLocalId(Arg(1));
                        break;
                    case "state":
                        // Presence is tested on args directly: "state RequestComplete 2020-01-01
                        // 50" passes that date and 50, while "state RequestComplete" passes null
                        // and 10000. An unparsable date or count throws, which ends in exit code
                        // 1.
                        result = requestClient.GetRequestsByStateCode(Arg(1),
                            args.Length > 2 ? DateTime.Parse(args[2]) : (DateTime?)null,
                            args.Length > 3 ? int.Parse(args[3]) : 10000);
                        break;
                    default:
                        // A missing or unknown job name lands here, and the usage text becomes the
                        // message printed to standard error.
                        throw new ArgumentException(Usage);
                }

                // A null result, as an unknown local id gives in the tests, prints as null.
                Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented));
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
