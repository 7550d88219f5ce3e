// Stands in for the Facebook SDK for Unity (Facebook.Unity). Facebook is never initialised and no one
// is ever logged in: Init leaves IsInitialized false, log-in, share and invite answer with an error,
// and Graph API calls are dropped.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface IGraphResult : IResult { }

    public interface ILoginResult : IResult { }

    public interface IAppInviteResult : IResult { }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    public static class FB
    {
        private class NotInitialisedResult : ILoginResult, IAppInviteResult, IShareResult
        {
            public string Error { get { return "Facebook is not initialised"; } }
            public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();
            public string RawResult { get { return string.Empty; } }
            public bool Cancelled { get { return false; } }
            public string PostId { get { return null; } }
        }

        public static bool IsInitialized { get { return false; } }

        public static bool IsLoggedIn { get { return false; } }

        /// <summary>
        /// onHideUnity and authResponse are ignored here; the SDK calls onHideUnity with false when
        /// its own UI covers the game and with true when the game shows again.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            // onInitComplete runs at once, before Init returns; the SDK calls it when its
            // initialisation completes.
            onInitComplete?.Invoke();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            callback?.Invoke(new NotInitialisedResult());
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            callback?.Invoke(new NotInitialisedResult());
        }

        public static void LogOut()
        {
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            callback?.Invoke(new NotInitialisedResult());
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                callback?.Invoke(new NotInitialisedResult());
            }
        }
    }
}
