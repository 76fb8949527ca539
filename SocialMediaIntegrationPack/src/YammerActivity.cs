using System;
using System.Collections.Generic;
using Microsoft.SystemCenter.Orchestrator.Integration;
using RestSharp;
using SocialMediaIntegrationPack.Properties;

namespace SocialMediaIntegrationPack
{
    /// <summary>
    /// Represents abstract activity, which calls the Yammer REST API.
    /// </summary>
    public abstract class YammerActivity
    {
        /// <summary>
        /// Gets or sets the configuration with the user's access token and secret.
        /// </summary>
        [ActivityConfiguration]
        public TwitterConfiguration Configuration { get; set; }

        [ActivityOutput("Yammer Response")]
        public string Response { get; set; }

        [ActivityOutput]
        public List<YammerMessage> Messages { get; set; }

        /// <summary>
        /// The group, message or user ID that IDType names.
        /// </summary>
        [ActivityInput("ID", Optional = true)]
        public string Id { get; set; }

        /// <summary>
        /// The service's address: the YAMMER_URL setting, else the real service.
        /// </summary>
        protected static string YammerUrl
        {
            get { return Environment.GetEnvironmentVariable("YAMMER_URL") ?? "https://www.yammer.com/"; }
        }

        protected void CheckId()
        {
            long id;
            if (!long.TryParse(Id, out id))
            {
                throw new ArgumentException(Resources.INCORRECT_ID);
            }
        }

        protected RestClient GetClient(string accessToken, string accessTokenSecret)
        {
            // OAuth 1.0 with a PLAINTEXT signature: no consumer secret, then the token secret.
            var client = new RestClient(YammerUrl);
            client.AddDefaultHeader("Authorization", string.Format("OAuth oauth_signature_method=\"PLAINTEXT\", oauth_token=\"{0}\", oauth_signature=\"%26{1}\"",
                Uri.EscapeDataString(accessToken), Uri.EscapeDataString(Uri.EscapeDataString(accessTokenSecret))));
            return client;
        }

        /// <summary>
        /// Throws InternetConnectionException when the service was not reached, and an exception
        /// with the status when it did not answer with success.
        /// </summary>
        protected void CheckResponse(IRestResponse response)
        {
            if (response.ResponseStatus != ResponseStatus.Completed)
            {
                Response = response.ErrorMessage;
                throw new InternetConnectionException();
            }
            int status = (int)response.StatusCode;
            if (status < 200 || status > 299)
            {
                Response = string.Format(Resources.SERVICE_ERROR, status, response.StatusDescription);
                throw new Exception(Response);
            }
        }
    }
}
