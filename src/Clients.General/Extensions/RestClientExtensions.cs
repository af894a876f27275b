/*
 * Makes RestSharp's asynchronous calls synchronous by blocking on GetAwaiter().GetResult(),
 * logging the method and full URI before each call and the response after it. SafeExecute builds
 * on the generic Execute, repeating the same request with a fixed pause until a response is
 * successful or the attempts are used up. Every log call goes through ?., so a null logger only
 * turns logging off.
 */
using RestSharp;
using Serilog;
using System.Threading;

namespace Clients.General.Extensions
{
    public static class RestClientExtensions
    {
        public static RestResponse<T> Execute<T>(this RestClient client, RestRequest request, ILogger logger)
        {
            logger?.Information("Запрос {Method} {Uri}", request.Method, client.BuildUri(request));
            var response = client.ExecuteAsync<T>(request).GetAwaiter().GetResult();
            LogResponse(logger, response);
            return response;
        }

        public static RestResponse Execute(this RestClient client, RestRequest request, ILogger logger)
        {
            logger?.Information("Запрос {Method} {Uri}", request.Method, client.BuildUri(request));
            var response = client.ExecuteAsync(request).GetAwaiter().GetResult();
            LogResponse(logger, response);
            return response;
        }

        public static RestResponse<T> SafeExecute<T>(this RestClient client, RestRequest request, ILogger logger, int maxAttempts, int delayBetweenAttemptsInMilliseconds)
        {
            var response = client.Execute<T>(request, logger);
            // The first call runs before the loop, so attempt starts at 2: maxAttempts 3 gives at
            // most three calls and two pauses, 1 or less gives one call, and the last response is
            // returned even when it failed.
            for (var attempt = 2; attempt <= maxAttempts && !response.IsSuccessful; attempt++)
            {
                logger?.Warning("Попытка {Attempt} из {MaxAttempts}", attempt, maxAttempts);
                Thread.Sleep(delayBetweenAttemptsInMilliseconds);
                response = client.Execute<T>(request, logger);
            }
            return response;
        }

        private static void LogResponse(ILogger logger, RestResponse response)
        {
            if (response.IsSuccessful)
            {
                logger?.Information("Ответ {StatusCode}: {Content}", response.StatusCode, response.Content);
            }
            else
            {
                logger?.Error(response.ErrorException, "Ответ {StatusCode}: {ErrorMessage} {Content}", response.StatusCode, response.ErrorMessage, response.Content);
            }
        }
    }
}
