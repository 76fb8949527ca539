using System.Collections.Generic;
using Microsoft.SystemCenter.Orchestrator.Integration;
using RestSharp;

namespace SocialMediaIntegrationPack
{
    /// <summary>
    /// Represents a Yammer Activity that gets the messages the authenticated user can see.
    /// </summary>
    [Activity("Get Yammer Messages")]
    public class YammerGetMessagesAct : YammerActivity
    {
        private static readonly string apiResourceName = "api/v1/messages.json";

        [ActivityMethod]
        public void Execute()
        {
            var client = GetClient(Configuration.AccessToken, Configuration.AccessTokenSecret);
            var request = new RestRequest(apiResourceName, Method.GET);
            AddRequestExtraParameters(request);
            var response = client.Execute<YammerMessages>(request);
            CheckResponse(response);
            Response = response.StatusDescription;
            Messages = FilterMessages(response.Data != null && response.Data.Messages != null ? response.Data.Messages : new List<YammerMessage>());
        }

        /// <summary>
        /// Lets a derived activity add request parameters.
        /// </summary>
        protected virtual void AddRequestExtraParameters(RestRequest r)
        {
        }

        /// <summary>
        /// Lets a derived activity choose which of the received messages it reports.
        /// </summary>
        protected virtual List<YammerMessage> FilterMessages(List<YammerMessage> lst)
        {
            return lst;
        }
    }
}
