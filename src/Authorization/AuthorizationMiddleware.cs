/*
 * Guards the request pipeline. A request whose path matches one of the configured exempt patterns
 * passes straight on. Every other request must carry a "token" header that a remote service
 * accepts, or an UnauthorizedAccessException is thrown before later middleware runs. The token
 * check posts the token to the service's "/authorize" endpoint and decides from the JSON reply.
 * UseAuthorize adds the middleware, and AuthorizationOptions supplies the exempt list and the
 * service URL.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using GaldaLor.DataProtection.BuildingBlocks.Contracts;
using GaldaLor.DataProtection.Common.Utils.Extensions;
using GaldaLor.DataProtection.Common.Utils.HttpUtils;
using System.Text.RegularExpressions;

namespace GaldaLor.DataProtection.Common.Utils.Authorization
{
    public class AuthorizationMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly AuthorizationOptions options;

        public AuthorizationMiddleware(RequestDelegate next, IOptions<AuthorizationOptions> options, IHttpClientFactory httpClientFactory)
        {
            _next = next;
            this.httpClientFactory = httpClientFactory;
            this.options = options.Value;
        }

        public async Task Invoke(HttpContext httpContext)
        {
            // The patterns are rebuilt on every request from a comma-separated list, and empty
            // entries are dropped, so "/a,,/b" gives two patterns. The list must not be null. The
            // sequence is lazy, so Any builds patterns only until the first match.
            IEnumerable<Regex> exemptedEndpoints = options.ExemptedEndpoints
                                                        .Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries)
                                                        .Select(s => new Regex(s.ToRegex(), RegexOptions.IgnoreCase));

            // check whether request has to be validated for the Endpoint.
            if (exemptedEndpoints.Any(rx => rx.IsMatch(httpContext.Request.Path.ToString())))
            {
                await _next.Invoke(httpContext);
            }
            else
            {
                // If the header is repeated, the StringValues conversion hands ValidateToken one
                // comma-joined string.
                if (!httpContext.Request.Headers.TryGetValue("token", out var token))
                {
                    throw new UnauthorizedAccessException("Token not avaliable");
                }

                if (!await ValidateToken(token!))
                {
                    throw new UnauthorizedAccessException("Unauthorized");
                }

                await _next.Invoke(httpContext);
            }
        }

        private async Task<bool> ValidateToken(string token)
        {
            var client = httpClientFactory.CreateClient("default");

            // A base URL that ends in a slash gives a double slash before "authorize".
            var url = options.RbacServiceUrl + "/authorize";

            var request = new AuthorizationRequest();
            request.UserOperationContext.User.Token = token;

            HttpContent content = new JsonContent(request);

            var response = await client.PostAsync(url, content);
            var responseContent = await response.Content.ReadAsStringAsync();
            var authResponse = JsonConvert.DeserializeObject<AuthorizationResponse>(responseContent);

            // The decision rests only on the body, not on the HTTP status. An empty or unparsable
            // reply, or a Result that reports failure, ends in the exception below rather than
            // false.
            if (authResponse?.Result != null && !authResponse.Result.Failed())
                return true;

            throw new UnauthorizedAccessException("Unauthorized");
        }
    }

    public static class CustomAuthMiddleware
    {
        /// <summary>
        /// Only middleware added after this call is guarded; anything registered earlier runs
        /// before the check.
        /// </summary>
        public static IApplicationBuilder UseAuthorize(this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<AuthorizationMiddleware>();
        }
    }

    public class AuthorizationOptions
    {
        public string ExemptedEndpoints { get; set; }
        public string RbacServiceUrl { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
