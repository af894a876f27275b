/*
 * Supplies RestSharp with an authenticator that adds two fixed headers to each outgoing request:
 * the API key and the user token, both captured once at construction.
 */
using RestSharp;
using RestSharp.Authenticators;
using System.Threading.Tasks;

namespace Clients.ZendeNix.Base
{
    public class Authenticator : IAuthenticator
    {
        private const string ApiKeyHeaderName = "api-key";
        private const string UserTokenHeaderName = "user-token";
        private readonly string ApiKey;
        private readonly string UserToken;

        public Authenticator(string apiKey, string userToken)
        {
            ApiKey = apiKey;
            UserToken = userToken;
        }
        public ValueTask Authenticate(RestClient client, RestRequest request)
        {
            // A null request is skipped. The work is synchronous, so an already completed
            // ValueTask is returned.
            request?.AddHeader(ApiKeyHeaderName, ApiKey)
                    .AddHeader(UserTokenHeaderName, UserToken);

            return new ValueTask();
        }
    }
}
