/*
 * Holds a Twitter access token and secret as Orchestrator activity inputs, plus a user name set
 * only from code.
 */
using Microsoft.SystemCenter.Orchestrator.Integration;

namespace SocialMediaIntegrationPack
{
    #region Twitter Published Activity

    /// <summary>
    /// Published Activity to enter Twitter account configuration values
    /// </summary>
    [ActivityData("Twitter Account Configuration")]
    public class TwitterConfiguration
    {
        [ActivityInput("Access Token")]
        public string AccessToken { get; set; }

        [ActivityInput("Access Token Secret")]
        public string AccessTokenSecret { get; set; }

        /// <summary>
        /// Has no ActivityInput attribute, so it is not offered as an input like the token fields.
        /// </summary>
        public string UserName { get; set; }

        public TwitterConfiguration() { }
        /// <summary>
        /// Sets only the two token values and leaves UserName null.
        /// </summary>
        public TwitterConfiguration(string accessToken, string accessTokenSecret)
        {
            AccessToken = accessToken;
            AccessTokenSecret = accessTokenSecret;
        }
    }
 
    #endregion
}
