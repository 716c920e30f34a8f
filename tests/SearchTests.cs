using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace RalbeTec.Reshare.Tests
{
    public class SearchTests : IDisposable
    {
        private readonly StandIn _standIn = new StandIn();

        public void Dispose() => _standIn.Dispose();

        [Fact]
        public void IsbnWithHyphensFindsOnlyLendableTitles()
        {
            var results = _standIn.SearchClient().QueryByIsxn("978-0-441-47812-5");

            Assert.Equal(new[] { "5bf370e0-8cca-4d9c-82e4-5170ab2a0a39" }, results.Select(r => r.Id));
            Assert.Equal("The Left Hand of Darkness", results[0].Title);
        }

        [Fact]
        public async Task IsxnLengthChoosesTheQuery()
        {
            var client = _standIn.SearchClient();

            // By the expected results, hyphens do not count towards the length: 12345678 is taken
            // as an ISSN and found, while 1234-567, eight characters but seven digits, gives null.
            Assert.Equal("Journal of Interlibrary Loan", (await client.QueryByIsxnAsync("12345678")).Single().Title);
            Assert.Equal("The Dispossessed", (await client.QueryByIsxnAsync("0-06-051275-x")).Single().Title);
            Assert.Null(await client.QueryByIsxnAsync("1234-567"));
        }

        [Fact]
        public void OclcNumber()
        {
            var results = _standIn.SearchClient().QueryByOclcNumber("ocm00067890");

            Assert.Equal("a89eccf0-57a6-495e-898d-32b9b2210f2f", results.Single().Id);
        }

        [Fact]
        public void TitleAuthorAndYearMatchByPrefix()
        {
            var results = _standIn.SearchClient().QueryByBibInfo("the left hand", "le guin", "196");

            Assert.Equal("The Left Hand of Darkness", results.Single().Title);
        }

        [Fact]
        public async Task QuotesAndBackslashesInTermsStillMakeAValidQuery()
        {
            var client = _standIn.SearchClient();

            Assert.Equal("e54b1f4d-7d49-4be2-a2ed-8a1d8e5e9f30", (await client.QueryByBibInfoAsync("Say \"Cheese\"")).Single().Id);
            Assert.Empty(await client.QueryByBibInfoAsync("Say \\\"Cheese"));
        }
    }
}
