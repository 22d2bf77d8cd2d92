/*
 * Callback wrapper around UnityWebRequest GET. sendGetRequest returns a Response at once and runs
 * the request as a coroutine on the given MonoBehaviour. Callers chain OnSuccess and OnError on
 * that Response to attach handlers. When the request finishes, answer passes the body to
 * onSuccess, or passes the error and body to the error handlers.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System;

namespace TapBattle.Networking
{
    public class Response
    {
        public OnSuccess onSuccess;
        public OnError onError;
        public Action onErrorAction;
        /// <summary>
        /// Each setter returns the same Response, so handlers can be chained; a later call replaces
        /// the earlier handler of that kind.
        /// </summary>
        public Response OnSuccess(OnSuccess onSuccess)
        {
            this.onSuccess = onSuccess;
            return this;
        }

        public Response OnError(OnError onError)
        {
            this.onError = onError;
            return this;
        }

        public Response OnError(Action onError)
        {
            this.onErrorAction = onError;
            return this;
        }
    }

    public class NetworkRequest
    {
        /// <summary>
        /// The request completes in a later frame, so handlers attached right after this returns
        /// are in place; handlers attached after completion are never called.
        /// </summary>
        public static Response sendGetRequest(MonoBehaviour monoBehaviour, string url)
        {
            Response response = new Response();
            monoBehaviour.StartCoroutine(sendGetRequestCoroutine(url, response));
            return response;
        }

        static IEnumerator sendGetRequestCoroutine(string url, Response response)
        {
            UnityWebRequest request = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();
            answer(request, response);
            // Disposal comes after answer, because the handlers read downloadHandler.text.
            request.Dispose();
        }

        /// <summary>
        /// Hands a finished request's answer to the response's handlers.
        /// </summary>
        internal static void answer(UnityWebRequest request, Response response)
        {
            // HTTP error statuses take this path too, with the response body still passed; both
            // error handler kinds run if both are set.
            if (request.isNetworkError || request.isHttpError)
            {
                if (response.onError != null)
                {
                    response.onError(request.error, request.downloadHandler.text);
                }
                

                if(response.onErrorAction != null)
                {
                    response.onErrorAction();
                }
                
            }
            else
            {
                // With no success handler set, a successful result is silently dropped.
                if (response.onSuccess != null)
                {
                    response.onSuccess(request.downloadHandler.text);
                }
                
            }
        }
    }
}
