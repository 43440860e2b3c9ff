/*
 * Wraps Unity web requests to the app's backend and web asset host in coroutines that run on this
 * component and report back through callbacks. Public Request and Send methods build a URL or
 * form, start GetAsync, PostAsync or PostJsonAsync, and parse the body in a success lambda, where
 * a parse exception is logged and turned into Error_InvalidResponse. Each request passes through
 * SendRequest and then HandleResponse, which calls the success callback only for status 200 and
 * otherwise maps the failure to a StringTable key for errorCallback. Service requests carry an app
 * version header and, when a session exists, its bearer token from the UserDataStore on the same
 * GameObject.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using QUARALIX.GALVEFEN_App.Utilities;


namespace QUARALIX.GALVEFEN_App.DataAccess
{
    /// <summary>
    /// All requests are coroutines of this MonoBehaviour, so deactivating or destroying its
    /// GameObject, or any StopAllCoroutines call here, abandons pending requests without invoking
    /// either callback.
    /// </summary>
    public class ServiceAccess : MonoBehaviour
    {
        private UserDataStore _UserDataStore;
        private readonly ClassLogger Log = new ClassLogger(typeof(ServiceAccess));

        /// <summary>
        /// Resolved lazily from the same GameObject and cached. If no UserDataStore component
        /// exists, the field stays null and GetComponent runs again on every access, so a store
        /// added later is still picked up.
        /// </summary>
        private UserDataStore UserDataStore
        {
            get
            {
                if (_UserDataStore == null)
                {
                    _UserDataStore = gameObject.GetComponent<UserDataStore>();
                }
                return _UserDataStore;
            }
        }

        public DateTime LastRequestDateTime { get; private set; }
        public DateTime LastConnectionDateTime { get; private set; }

        /// <summary>
        /// Null when there is no store or no available session. ApplyDefaultHeaders then omits the
        /// Authorization header, and service calls go out without a token.
        /// </summary>
        private string AccessTokenString
        {
            get
            {
                if (UserDataStore != null && UserDataStore.IsSessionAvailable)
                {
                    return UserDataStore.Session.access_token;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Ends every request this component has running, so their success and error callbacks are
        /// never called; callers waiting on them must reset their own state.
        /// </summary>
        public void CancelAllRequests()
        {
            try
            {
                StopAllCoroutines();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "CancelAllRequests failed.");
            }
        }

        /// <summary>
        /// Posts a password grant as a urlencoded form to the Token endpoint under the service
        /// root, not under /api. A rejection with a non-200 status and a body of
        /// {"error":"invalid_grant"} reaches HandleResponse, which maps it through GetStrEnum to
        /// Error_InvalidLogin. Because the URL starts with the service URL, a bearer token from an
        /// existing session is sent as well.
        /// </summary>
        public void RequestLogin(string authName, string password, Action<Session> callback, Action<StringTable.Str, object[]> errorCallback)
        {
            WWWForm form = new WWWForm();
            form.AddField("grant_type", "password");
            form.AddField("username", authName);
            form.AddField("password", password);

            StartCoroutine(PostAsync(Config.ServiceUrl + "/Token", form, result =>
            {
                try
                {
                    // JSON that JsonUtility cannot parse throws and is reported as
                    // Error_InvalidResponse, but a valid object with missing fields still reaches
                    // callback with default values.
                    callback(JsonUtility.FromJson<Session>(result.text));
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "RequestLogin failed\n{0}", result.text);
                    errorCallback(StringTable.Str.Error_InvalidResponse, null);
                }
            }, errorCallback, null, "application/x-www-form-urlencoded"));
        }

        /// <summary>
        /// GET to /api/Project/Projects with no query. The response is an object whose list field
        /// holds the projects, because JsonUtility cannot read a bare top-level JSON array.
        /// </summary>
        public void RequestProjects(Action<ProjectModel[]> callback, Action<StringTable.Str, object[]> errorCallback)
        {
            StartCoroutine(GetAsync("Projects", "Project", null, result =>
            {
                try
                {
                    ProjectListModel projectList = JsonUtility.FromJson<ProjectListModel>(result.text);
                    callback(projectList.list);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "RequestProjects failed\n{0}", result.text);
                    errorCallback(StringTable.Str.Error_InvalidResponse, null);
                }
            }, errorCallback));
        }

        public void RequestWebAssetJson<T>(string folder, string fileNameWithoutExtension, Action<T> callback, Action<StringTable.Str, object[]> errorCallback)
        {
            // Plain concatenation with no separator after the root, so WebAssetsRootUrl has to end
            // with a slash. For example, root "R/", folder "styles" and name "list" give
            // "R/styles/list.json". Default headers are added only if this URL starts with the
            // service URL.
            string url = string.Format("{0}{1}/{2}.json", Config.WebAssetsRootUrl, folder, fileNameWithoutExtension);
            StartCoroutine(GetAsync(url, result =>
            {
                try
                {
                    callback(JsonUtility.FromJson<T>(result.text));
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "RequestWebAssetJson failed: {0}\n{1}", url, result.text);
                    errorCallback(StringTable.Str.Error_InvalidResponse, null);
                }
            }, errorCallback));
        }

        public void RequestWebAssetFile(string folderName, string fileName, Action<byte[]> callback, Action<StringTable.Str, object[]> errorCallback)
        {
            // Same URL scheme as RequestWebAssetJson, except that the file name is used as given,
            // extension included, and the raw bytes are returned.
            string url = string.Format("{0}{1}/{2}", Config.WebAssetsRootUrl, folderName, fileName);
            DownloadFile(url, callback, errorCallback);
        }

        /// <summary>
        /// GET to /api/Public/Project/{id}, with the access code or token appended as one more path
        /// segment when present. Id 42 with code "abc" ends in /Project/42/abc, while a null or
        /// empty code leaves /Project/42.
        /// </summary>
        public void RequestProject(int projectId, string accessCodeOrToken, Action<ProjectModel> callback, Action<StringTable.Str, object[]> errorCallback)
        {
            string serviceUrl = string.Format("{0}/api/{1}/{2}/{3}", Config.ServiceUrl, "Public", "Project", projectId);

            if (!string.IsNullOrEmpty(accessCodeOrToken))
            {
                serviceUrl += "/" + accessCodeOrToken;
            }

            StartCoroutine(GetAsync(serviceUrl, result =>
            {
                try
                {
                    callback(JsonUtility.FromJson<ProjectModel>(result.text));
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "RequestProject failed\n{0}", result.text);
                    errorCallback(StringTable.Str.Error_InvalidResponse, null);
                }
            }, errorCallback));
        }

        /// <summary>
        /// POSTs the serialized id-token list as JSON to /api/Public/GetProjects and reads the same
        /// list wrapper as the parameterless overload.
        /// </summary>
        public void RequestProjects(ProjectIdTokenListModel projectIdTokens, Action<ProjectModel[]> callback, Action<StringTable.Str, object[]> errorCallback)
        {
            string json = JsonUtility.ToJson(projectIdTokens);

            StartCoroutine(PostJsonAsync("GetProjects", "Public", json, result =>
            {
                try
                {
                    ProjectListModel projectList = JsonUtility.FromJson<ProjectListModel>(result.text);
                    callback(projectList.list);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "RequestProjects by ProjectIdTokenList failed\n{0}", result.text);
                    errorCallback(StringTable.Str.Error_InvalidResponse, null);
                }
            }, errorCallback));
        }

        /// <summary>
        /// Two-step download. The first GET returns a JSON redirect object, and DownloadFile then
        /// fetches its location. The same progressCallback is passed to both steps, so progress
        /// runs from zero toward one twice. The redirect target gets default headers only if it
        /// starts with the service URL.
        /// </summary>
        public void RequestProjectAssetBundle(string projectAssetBundleName, string accessToken, Action<byte[]> callback, Action<StringTable.Str, object[]> errorCallback, Action<float> progressCallback = null)
        {
            string serviceUrl = string.Format("{0}/api/{1}/{2}/{3}", Config.ServiceUrl, "AssetBundle", "Project", projectAssetBundleName);

            if (!string.IsNullOrEmpty(accessToken))
            {
                serviceUrl += "/" + accessToken;
            }

            // Stops every other request running on this component before starting, including an
            // earlier bundle download; those requests never call back.
            StopAllCoroutines();
            StartCoroutine(GetAsync(serviceUrl, result =>
            {
                try
                {
                    // The body must be a JSON object that carries the download target in its
                    // location field.
                    CustomRedirect redirect = JsonUtility.FromJson<CustomRedirect>(result.text);
                    DownloadFile(redirect.location, callback, errorCallback, progressCallback);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "RequestProjectAssetBundle BlobStorage URL failed\n{0}", result.text);
                    errorCallback(StringTable.Str.Error_InvalidResponse, null);
                }
            }, errorCallback, progressCallback));
        }

        public void SendFeedback(FeedbackFormModel data, byte[] logfile, Action callback, Action<StringTable.Str, object[]> errorCallback)
        {

            // Rejects a null model, and also a model that has neither text nor a non-empty log
            // file. The error is reported synchronously, before any request starts.
            if (data == null || (string.IsNullOrEmpty(data.text) && (logfile == null || logfile.Length == 0)))
            {
                errorCallback(StringTable.Str.Error_InvalidData, null);
                return;
            }

            // The branch depends only on logfile being non-null. An empty array together with text
            // therefore still takes the multipart path and uploads an empty file part.
            if (logfile != null)
            {
                WWWForm form = new WWWForm();

                string textWithEmail = data.EmailAndTextString;
                if (!string.IsNullOrEmpty(textWithEmail))
                {
                    form.AddField("feedback", textWithEmail);
                }
                // Binary data makes the form multipart. PostAsync is told multipart/form-data so
                // that it keeps the Content-Type header carrying the boundary.
                form.AddBinaryData("logfile", logfile);

                // Cancels other requests on this component first, without their callbacks firing.
                // The text-only branch below does not do this.
                StopAllCoroutines();
                // Posts to /api/App/PostFeedbackWithFiles. On status 200 the response body is
                // ignored and callback runs with no arguments.
                StartCoroutine(PostAsync("PostFeedbackWithFiles", "App", form, result =>
                {
                    callback();
                }, errorCallback, null, "multipart/form-data"));
            }
            else
            {

                WWWForm form = new WWWForm();

                // The presence check here is on data.text itself, while the posted value is the
                // combined email-and-text string.
                if (!string.IsNullOrEmpty(data.text))
                {
                    // The email-plus-text string is posted under an empty field name, so the body
                    // is "=text". A plain-string [FromBody] binding reads exactly that form.
                    form.AddField(string.Empty, data.EmailAndTextString);
                }

                StartCoroutine(PostAsync("PostFeedback", "App", form, result =>
                {
                    callback();
                }, errorCallback, null, "application/x-www-form-urlencoded"));
            }
        }

        /// <summary>
        /// Uploads the bytes as a text/plain file part under the given file name to
        /// /api/App/UploadLogFiles. Like the feedback upload, it cancels other running requests
        /// first.
        /// </summary>
        public void SendLogFile(string fileName, byte[] bytes, Action callback, Action<StringTable.Str, object[]> errorCallback)
        {
            WWWForm form = new WWWForm();
            form.AddBinaryData("logfile", bytes, fileName, "text/plain");

            StopAllCoroutines();
            StartCoroutine(PostAsync("UploadLogFiles", "App", form, result =>
            {
                callback();
            }, errorCallback, null, "multipart/form-data"));
        }

        /// <summary>
        /// GET to /api/Test/CauseNewAppVersionRequiredError with default headers. A non-200
        /// response takes the usual HandleResponse mapping to errorCallback.
        /// </summary>
        public void TestAppVersionError(Action callback, Action<StringTable.Str, object[]> errorCallback)
        {
            StartCoroutine(GetAsync("CauseNewAppVersionRequiredError", "Test", null, result =>
            {
                callback();
            }, errorCallback));
        }

        /// <summary>
        /// Fetches any URL and hands back the response bytes. result.data is read inside the
        /// callback, before the using block in GetAsync disposes the request.
        /// </summary>
        public void DownloadFile(string downloadUrl, Action<byte[]> callback, Action<StringTable.Str, object[]> errorCallback, Action<float> progressCallback = null)
        {
            StartCoroutine(GetAsync(downloadUrl, result =>
            {
                callback(result.data);
            }, errorCallback, progressCallback));
        }

        /// <summary>
        /// Not an iterator itself: the query and URL are built at call time, and the URL overload's
        /// enumerator is returned. The length check skips the ampersand for the first pair, because
        /// only "?" is in the builder then; {a:"x y", b:"1"} yields "?a=x+y&amp;b=1". Keys go in as
        /// given and values are escaped. A null or empty dictionary adds nothing, giving
        /// {ServiceUrl}/api/{controller}/{action}.
        /// </summary>
        public IEnumerator GetAsync(string actionName, string controllerName, Dictionary<string, string> parameters, Action<DownloadHandler> callback, Action<StringTable.Str, object[]> errorCallback, Action<float> progressCallback = null)
        {
            StringBuilder query = new StringBuilder();

            if (parameters != null && parameters.Count > 0)
            {
                query.Append("?");
                foreach (KeyValuePair<string, string> parameter in parameters)
                {
                    if (query.Length > 1)
                    {
                        query.Append("&");
                    }
                    query.Append(parameter.Key);
                    query.Append("=");
                    query.Append(WWW.EscapeURL(parameter.Value));
                }
            }

            string url = string.Format("{0}/api/{1}/{2}{3}", Config.ServiceUrl, controllerName, actionName, query.ToString());

            return GetAsync(url, callback, errorCallback, progressCallback);
        }

        /// <summary>
        /// The request and its handlers are disposed when the using block exits right after
        /// HandleResponse. Callbacks must therefore finish reading the DownloadHandler
        /// synchronously and must not keep it.
        /// </summary>
        public IEnumerator GetAsync(string url, Action<DownloadHandler> callback, Action<StringTable.Str, object[]> errorCallback, Action<float> progressCallback = null)
        {
            using (UnityWebRequest www = UnityWebRequest.Get(url))
            {
                // Only service requests get the version and bearer headers, so asset and redirect
                // downloads from other hosts do not receive the access token.
                if (url.StartsWith(Config.ServiceUrl))
                {
                    ApplyDefaultHeaders(www);
                }

                yield return SendRequest(www, progressCallback);

                HandleResponse("GetAsync", www, url, callback, errorCallback);
            }
        }

        public IEnumerator PostAsync(string actionName, string controllerName, WWWForm form, Action<DownloadHandler> callback, Action<StringTable.Str, object[]> errorCallback, Action<float> progressCallback = null, string contentType = "application/x-www-form-urlencoded")
        {
            string url = string.Format("{0}/api/{1}/{2}", Config.ServiceUrl, controllerName, actionName);

            // Yielding the nested enumerator makes Unity run the URL overload to completion inside
            // this coroutine.
            yield return PostAsync(url, form, callback, errorCallback, progressCallback, contentType);
        }

        public IEnumerator PostAsync(string url, WWWForm form, Action<DownloadHandler> callback, Action<StringTable.Str, object[]> errorCallback, Action<float> progressCallback = null, string contentType = "application/x-www-form-urlencoded")
        {
            using (UnityWebRequest www = UnityWebRequest.Post(url, form))
            {
                if (url.StartsWith(Config.ServiceUrl))
                {
                    ApplyDefaultHeaders(www);
                }
                
                // For multipart, the Content-Type that UnityWebRequest.Post derived from the form
                // is kept, because it carries the boundary. Any other type overwrites that header.
                if (contentType != "multipart/form-data")
                {
                    www.SetRequestHeader("Content-Type", contentType);
                }

                yield return SendRequest(www, progressCallback);

                HandleResponse("PostAsync", www, url, callback, errorCallback);
            }
        }

        public IEnumerator PostJsonAsync(string actionName, string controllerName, string json, Action<DownloadHandler> callback, Action<StringTable.Str, object[]> errorCallback, Action<float> progressCallback = null)
        {
            string url = string.Format("{0}/api/{1}/{2}", Config.ServiceUrl, controllerName, actionName);

            yield return PostJsonAsync(url, json, callback, errorCallback, progressCallback);
        }

        public IEnumerator PostJsonAsync(string url, string json, Action<DownloadHandler> callback, Action<StringTable.Str, object[]> errorCallback, Action<float> progressCallback = null)
        {
            // Unlike the GET and form paths, this one applies default headers whatever host the
            // URL names.
            using (UnityWebRequest www = UnityWebRequest.Post(url, json))
            {
                // Encoded as utf-8, as the header declares.
                UploadHandlerRaw upload = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json));
                upload.contentType = "application/json; charset=utf-8";
                // The raw upload handler replaces the one Post built from the string, and its
                // contentType becomes the request's Content-Type header.
                www.uploadHandler = upload;

                ApplyDefaultHeaders(www);

                yield return SendRequest(www, progressCallback);

                HandleResponse("PostJsonAsync", www, url, callback, errorCallback);
            }
        }

        /// <summary>
        /// App-Version goes on every request this is called for. Authorization is added only when a
        /// session token is available, as "Bearer " followed by the token.
        /// </summary>
        private void ApplyDefaultHeaders(UnityWebRequest www)
        {
            www.SetRequestHeader("App-Version", Config.AppVersionRequestHeaderString);
            if (!string.IsNullOrEmpty(AccessTokenString))
            {
                www.SetRequestHeader("Authorization", "Bearer " + AccessTokenString);
            }
        }

        private IEnumerator SendRequest(UnityWebRequest www, Action<float> progressCallback = null)
        {
            // With this test flag, a one-second timeout makes slow requests fail as network
            // errors, which exercises the connection error paths.
            if (Config.bTestConnectionIssue)
            {
                www.timeout = 1;
            }

            // With a progress callback the operation is polled once per frame. The loop exits as
            // soon as isDone is set, so the last reported value may stay below 1; completion is
            // signalled only by the result callback.
            if (progressCallback != null)
            {
                AsyncOperation operation = www.SendWebRequest();
                while (!operation.isDone)
                {
                    progressCallback(operation.progress);
                    yield return null;
                }
            }
            else
            {
                yield return www.SendWebRequest();
            }
        }

        /// <summary>
        /// Transport failures become a no-internet or no-server key. Any status other than 200,
        /// including other 2xx codes, becomes an error key, and only 200 reaches callback.
        /// </summary>
        private void HandleResponse(string method, UnityWebRequest www, string url, Action<DownloadHandler> callback, Action<StringTable.Str, object[]> errorCallback)
        {
            if (www.isNetworkError)
            {
                Log.Error("{0} - Net: {1} - Error: {2} - {3}", method, Application.internetReachability, www.error, url);

                // Device reachability tells an offline device apart from a server that cannot be
                // reached.
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    errorCallback(StringTable.Str.Error_NoInternetConnection, null);
                }
                else
                {
                    errorCallback(StringTable.Str.Error_NoServerConnection, null);
                }
            }
            else if (www.responseCode != 200)
            {
                Log.Error("{0} error response: [{1}] {2} - {3} ", method, www.responseCode, www.downloadHandler.text, url);

                string errorString = null;

                // Only a body that starts exactly with {"error" is parsed, so leading whitespace
                // or another first key falls through to the status code. The parsed string, such
                // as "invalid_grant" or a Str member name, is then mapped by GetStrEnum.
                if (www.downloadHandler.text.StartsWith("{\"error\""))
                {
                    try
                    {
                        Error error = JsonUtility.FromJson<Error>(www.downloadHandler.text);
                        errorString = error.error;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "{0} error deserialization failed:\n{1}", method, www.downloadHandler.text);
                    }
                }

                if (string.IsNullOrEmpty(errorString))
                {
                    // Fallback key built from the status. 404 gives "Http_404", which matches
                    // Str.Http_404, while a code without a member, such as 403, ends up as
                    // Error_DefaultError.
                    errorString = "Http_" + www.responseCode;
                }

                errorCallback(StringTable.GetStrEnum(errorString), null);
            }
            else
            {
                callback(www.downloadHandler);
            }
        }

        /// <summary>
        /// JsonUtility cannot read or write a top-level JSON array, so arrays are wrapped in an
        /// object with an Items field. FromJson expects input shaped like {"Items":[...]}, and
        /// ToJson produces that shape.
        /// </summary>
        public static class JsonHelper
        {
            [Serializable]
            private class Wrapper<T>
            {
                public T[] Items;
            }

            public static T[] FromJson<T>(string json)
            {
                Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(json);
                return wrapper.Items;
            }

            public static string ToJson<T>(T[] array)
            {
                Wrapper<T> wrapper = new Wrapper<T>();
                wrapper.Items = array;
                return JsonUtility.ToJson(wrapper);
            }
        }
    }
}
