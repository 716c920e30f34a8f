using System;
using System.Threading.Tasks;
using Flurl.Http;
using Xunit;

namespace RalbeTec.Reshare.Tests
{
    public class SignInTests : IDisposable
    {
        private readonly StandIn _standIn = new StandIn();

        public void Dispose() => _standIn.Dispose();

        [Fact]
        public async Task WrongPasswordFailsTheCall()
        {
            // The 422 from the login call reaches the caller as it is.
            var ex = await Assert.ThrowsAsync<FlurlHttpException>(() => _standIn.SearchClient("wrong").QueryByOclcNumberAsync("ocm00067890"));

            Assert.Equal(422, ex.StatusCode);
        }

        [Fact]
        public void SeveralCallsSignInOnce()
        {
            var client = _standIn.SearchClient();

            client.QueryByOclcNumber("ocm00067890");
            client.QueryByOclcNumber("ocm00012345");
            client.QueryByBibInfo("The");

            // The token from the first call is reused for the next two, so exactly one sign-in is
            // logged.
            Assert.Equal(1, _standIn.LoggedLines($"Access token acquired for {_standIn.ApiUrl}"));
            Assert.NotEqual(0, _standIn.LoggedLines("User-Agent:RalbeTec/Reshare_"));
        }

        [Fact]
        public async Task SignsInAgainAfterA401()
        {
            var client = _standIn.SearchClient();
            await client.QueryByOclcNumberAsync("ocm00067890");

            _standIn.Restart();

            // The call that meets the 401 fails without retrying. Only the next call signs in
            // again.
            var ex = await Assert.ThrowsAsync<FlurlHttpException>(() => client.QueryByOclcNumberAsync("ocm00067890"));
            Assert.Equal(401, ex.StatusCode);
            Assert.Single(await client.QueryByOclcNumberAsync("ocm00067890"));
            Assert.Equal(2, _standIn.LoggedLines($"Access token acquired for {_standIn.ApiUrl}"));
        }
    }
}
