using Microsoft.SystemCenter.Orchestrator.Integration;
using RestSharp;
using SocialMediaIntegrationPack.Properties;
using System;
using System.Collections.Generic;

namespace SocialMediaIntegrationPack
{
  /// <summary>
  /// Represents a Yammer Activity that post a message for an authenticated user in Yammer.
  /// </summary>
  [Activity("PostYammerMessage")]
  public class YammerPostMessageAct : YammerActivity
  {
    /// <summary>
    /// The resource name that is used to construct the request URI.
    /// See <a href="https://developer.yammer.com/restapi/">Yammer Api</a>  for more details.
    /// </summary>
    private static readonly string apiResourceName = "api/v1/messages.json";
    /// <summary>
    /// When the value of IdType is one of these ID types this activity requires an current user ID.
    /// </summary>
    private HashSet<string> needID = new HashSet<string>() {"group_id", "replied_to_id", "direct_to_id"};
    /// <summary>
    /// Get or set the text of message to be posted.
    /// Maximum length is a limit of 10,000 characters.
    /// </summary>
    [ActivityInput("Text")]
    public string Text { get; set; }
    /// <summary>
    /// Sent this message to a group (group_id), to a private message recipient (direct_to_id),
    /// as a reply to another message (replied_to_id) or post to the home feed (on the home page when signed in,
    /// default option) <b>None</b>.
    /// See <a href="https://developer.yammer.com/restapi/#messages-parameters-create">Yammer Create messages </a>
    /// for more details about sent the message to a private message recipient and as a reply to another message.
    /// </summary>
    [ActivityInput("IDType", Default = "None", Options = "None,group_id,replied_to_id,direct_to_id")]
    public string IdType { get; set; }
    /// <summary>
    /// Create a new message for the authenticated user in Yammer.
    /// </summary>
    [ActivityMethod()]
    public void Execute()
    {
      // Whitespace-only text still passes this check.
      if (string.IsNullOrEmpty(Text))
      {
        throw new ArgumentException(Resources.StatusMinLengthError);
      }
      var client = GetClient(Configuration.AccessToken, Configuration.AccessTokenSecret);
      var request = new RestRequest(apiResourceName, Method.POST);
      // Reset before the request so results from an earlier run never carry over.
      Messages = new List<YammerMessage>();
      request.AddParameter("body", Text);          
      // Only the three listed ID types add an ID. "None", null or any other value, including a
      // different letter case, posts to the home feed.
      if (needID.Contains(IdType))
      {
        CheckId();
        // The IdType value is sent as the parameter name itself, so the option strings must match
        // the API's parameter names exactly.
        request.AddParameter(IdType, Id);
      }
      var response = client.Execute<YammerMessages>(request);
      CheckResponse(response);
      Response = response.StatusDescription;
      // When the response has no data or no message list, Messages stays empty.
      if (response.Data != null && response.Data.Messages != null)
        Messages.AddRange(response.Data.Messages);
    }
  }
}
