/*
 * Runs UseAuthorize end to end on an in-memory test server, with the RBAC service replaced by a
 * message handler on the "default" named HttpClient. The test checks two things: which paths skip
 * the authorization check, and how the middleware shapes its token call to the RBAC service.
 * Refusals are expected to surface as UnauthorizedAccessException thrown from the client call,
 * since nothing in this pipeline turns them into a status code.
 */
using GaldaLor.DataProtection.BuildingBlocks.Contracts;
using GaldaLor.DataProtection.Common.Utils.Authorization;
using GaldaLor.DataProtection.Common.Utils.HttpUtils;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace GaldaLor.DataProtection.Common.Utils.Tests
{
    public class AuthorizationMiddlewareTests
    {
        // Answers as the RBAC service would, accepting only "good".
        private class RbacHandler : HttpMessageHandler
        {
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Assert.Equal("http://rbac/authorize", request.RequestUri!.ToString());
                var body = JsonConvert.DeserializeObject<AuthorizationRequest>(await request.Content!.ReadAsStringAsync(cancellationToken));
                // The token is read from the serialized request body, so "good" arrives here only
                // if the middleware copied the request's "token" header into
                // UserOperationContext.User.Token.
                var result = new Result { Success = body!.UserOperationContext.User.Token == "good" };

                return new HttpResponseMessage { Content = new JsonContent(new AuthorizationResponse { Result = result }) };
            }
        }

        [Fact]
        public async Task ExemptedPathsPassAndOthersNeedAnAcceptedToken()
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseTestServer();
            // The tuple assignment sets both options at once. "/health*" covers any path under
            // /health, but "/swagger" has no star, so the last request shows it does not exempt
            // "/swagger/x".
            builder.Services.Configure<AuthorizationOptions>(o => (o.ExemptedEndpoints, o.RbacServiceUrl) = ("/swagger,/health*", "http://rbac"));
            builder.Services.AddHttpClient("default").ConfigurePrimaryHttpMessageHandler(() => new RbacHandler());
            var app = builder.Build();
            app.UseAuthorize();
            app.MapGet("/Health/live", () => "alive");
            app.MapGet("/data", () => "data");
            await app.StartAsync();
            var server = app.GetTestServer();

            // Route /Health/live is reached as /health/LIVE with no token, so the exemption match
            // is expected to ignore case.
            Assert.Equal("alive", await server.CreateClient().GetStringAsync("/health/LIVE"));
            var response = await server.CreateRequest("/data").AddHeader("token", "good").GetAsync();
            Assert.Equal("data", await response.Content.ReadAsStringAsync());

            // With no token header the request is refused with its own message, distinct from the
            // RBAC refusal checked below.
            var missing = await Assert.ThrowsAsync<UnauthorizedAccessException>(() => server.CreateRequest("/data").GetAsync());
            Assert.Equal("Token not avaliable", missing.Message);
            var refused = await Assert.ThrowsAsync<UnauthorizedAccessException>(() => server.CreateRequest("/swagger/x").AddHeader("token", "bad").GetAsync());
            Assert.Equal("Unauthorized", refused.Message);
        }
    }
}
