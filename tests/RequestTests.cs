using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RalbeTec.Reshare.Models.Enumerations;
using Xunit;

namespace RalbeTec.Reshare.Tests
{
    public class RequestTests : IDisposable
    {
        private readonly StandIn _standIn = new StandIn();

        public void Dispose() => _standIn.Dispose();

        [Fact]
        public void CreateThroughTheListenerAndReadItBack()
        {
            var request = _standIn.RequestClient().CreateReshareRequest("patron9", "Main Library", "a89eccf0-57a6-495e-898d-32b9b2210f2f", "The Dispossessed");

            Assert.NotNull(request.Hrid);
            Assert.Equal("patron9", request.PatronIdentifier);
            Assert.Equal("Main Library", request.PickupLocation);
            Assert.Equal("a89eccf0-57a6-495e-898d-32b9b2210f2f", request.SystemInstanceIdentifier);
            Assert.Equal("The Dispossessed", request.Title);
            Assert.Equal("RequestIdle", request.State.Code);
        }

        [Fact]
        public async Task ListenerAnswerWithoutMessageThrows()
        {
            await Assert.ThrowsAsync<ApplicationException>(() =>
                _standIn.RequestClient().CreateReshareRequestAsync(null, "Main Library", "a89eccf0-57a6-495e-898d-32b9b2210f2f", "The Dispossessed"));
        }

        [Fact]
        public void ReadById()
        {
            var request = _standIn.RequestClient().GetRequestDetails("6a1e9c2d-3b4f-4a6e-8d7c-1b2a3c4d5e02");

            Assert.Equal("DIKU-1002", request.Hrid);
            Assert.Equal(StateCode.RequestComplete.ToString(), request.State.Code);
        }

        [Fact]
        public async Task UnknownIdThrowsOnceRetriesAreSpent()
        {
            var ex = await Assert.ThrowsAsync<ApplicationException>(() => _standIn.RequestClient().GetRequestDetailsAsync("no-such-id"));

            Assert.Equal(4, ((AggregateException)ex.InnerException).InnerExceptions.Count);
        }

        [Fact]
        public async Task ReadByLocalId()
        {
            var client = _standIn.RequestClient();

            Assert.Equal("9f8e7d6c-5b4a-4392-8170-6f5e4d3c2b03", client.GetRequestDetailsByLocalId("DIKU-1003").Id);
            Assert.Null(await client.GetRequestDetailsByLocalIdAsync("DIKU-9999"));
        }

        [Fact]
        public void ListByStateCodeSinceADate()
        {
            var list = _standIn.RequestClient().GetRequestsByStateCode(StateCode.RequestComplete.ToString(), new DateTime(2020, 1, 1));

            Assert.Equal(new[] { "DIKU-1002" }, list.Results.Select(r => r.Hrid));
        }

        [Fact]
        public async Task ListingPagesUntilAShortPage()
        {
            lock (_standIn.Server.Requests)
            {
                _standIn.Server.Requests.AddRange(Enumerable.Range(0, 150).Select(i => JObject.FromObject(new
                {
                    id = $"paged-{i}",
                    isRequester = true,
                    state = new { code = "RequestPaged" },
                    dateCreated = new DateTime(2025, 1, 1).AddMinutes(i),
                    lastUpdated = new DateTime(2025, 1, 1)
                })));
            }

            var list = await _standIn.RequestClient().GetRequestsByStateCodeAsync("RequestPaged");

            // Distinct ids show that paging neither repeated nor skipped a record; each added
            // record has its own dateCreated, which fixes the newest-first order. Two logged list
            // calls mean the second page came back short.
            Assert.Equal(150, list.Results.Select(r => r.Id).Distinct().Count());
            Assert.Equal(2, _standIn.LoggedLines($"Calling GET {_standIn.ApiUrl}rs/patronrequests?"));
        }
    }
}
