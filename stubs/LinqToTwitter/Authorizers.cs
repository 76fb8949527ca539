// Replacement for LinqToTwitter (no version of it is served here): the authorizers that the pack
// calls. Requests are signed with OAuth 1.0a by RestSharp's OAuth1Authenticator.
using System;
using System.Collections.Specialized;
using System.Web;
using RestSharp;
using RestSharp.Authenticators;

namespace LinqToTwitter
{
    public interface ITwitterAuthorizer
    {
        bool IsAuthorized { get; }

        InMemoryCredentials Credentials { get; }
    }

    /// <summary>The application's consumer key and secret and the user's access token and secret.</summary>
    public class InMemoryCredentials
    {
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
        public string OAuthToken { get; set; }
        /// <summary>The access token secret.</summary>
        public string AccessToken { get; set; }
    }

    /// <summary>Authorizes with an access token and secret that the user already has.</summary>
    public class SingleUserAuthorizer : ITwitterAuthorizer
    {
        public InMemoryCredentials Credentials { get; set; }

        public bool UseCompression { get; set; }

        public bool IsAuthorized
        {
            get { return !string.IsNullOrEmpty(Credentials.OAuthToken) && !string.IsNullOrEmpty(Credentials.AccessToken); }
        }
    }

    /// <summary>Gets an access token by the PIN that the authorize page shows to the user.</summary>
    public class PinAuthorizer : SingleUserAuthorizer
    {
        /// <summary>Is handed the address of the authorize page.</summary>
        public Action<string> GoToTwitterAuthorization { get; set; }

        /// <summary>Asks the user for the PIN.</summary>
        public Func<string> GetPin { get; set; }

        public void Authorize()
        {
            var client = new RestClient(TwitterContext.BaseUrl)
            {
                Authenticator = OAuth1Authenticator.ForRequestToken(Credentials.ConsumerKey, Credentials.ConsumerSecret, "oob")
            };
            NameValueCollection requestToken = PostForm(client, "oauth/request_token");
            GoToTwitterAuthorization(TwitterContext.BaseUrl + "oauth/authorize?oauth_token=" + Uri.EscapeDataString(requestToken["oauth_token"]));
            string pin = GetPin();

            client.Authenticator = OAuth1Authenticator.ForAccessToken(Credentials.ConsumerKey, Credentials.ConsumerSecret,
                requestToken["oauth_token"], requestToken["oauth_token_secret"], pin);
            NameValueCollection accessToken = PostForm(client, "oauth/access_token");
            Credentials.OAuthToken = accessToken["oauth_token"];
            Credentials.AccessToken = accessToken["oauth_token_secret"];
        }

        private static NameValueCollection PostForm(RestClient client, string resource)
        {
            return HttpUtility.ParseQueryString(TwitterContext.Execute(client, new RestRequest(resource, Method.POST)).Content);
        }
    }
}
