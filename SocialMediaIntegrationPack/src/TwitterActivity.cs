/*
 * Base for the Twitter activities. It carries the configured access tokens, the Response output
 * every activity writes, and two helpers. Authorize turns the encrypted tokens in Configuration
 * into a TwitterContext or throws. LogException copies an error's message into Response and throws
 * the inner exception when there is one.
 */
using System;
using Microsoft.SystemCenter.Orchestrator.Integration;
using LinqToTwitter;
using SocialMediaIntegrationPack.Properties;

namespace SocialMediaIntegrationPack
{
    /// <summary>
    /// Represents abstract activity, which allows posting tweets.
    /// </summary>
    public abstract class TwitterActivity
    {
        /// <summary>
        /// Twitter maximum status length.
        /// </summary>
        protected static readonly int STATUS_MAX_LENGTH = 140;

        /// <summary>
        /// Gets or sets the configuration for Authorization.
        /// </summary>
        /// <value>The configuration.</value>
        [ActivityConfiguration]
        public TwitterConfiguration Configuration { get; set; }

        /// <summary>
        /// Gets or sets the response.
        /// </summary>
        /// <value>The response.</value>
        [ActivityOutput("Twitter Response")]
        public string Response { get; set; }
        
        /// <summary>
        /// Cleans exception from twitter-related not-util information and displays only InnerException which is exception showing what exactly is wrong. 
        /// </summary>
        /// <param name="exception">The exception.</param>
        protected void LogException(Exception exception)
        {
            // When an inner exception exists it is thrown from here, so the caller's code after
            // LogException is skipped, and the stack trace restarts at this throw.
            if (exception.InnerException != null)
            {
                Response = exception.InnerException.Message;
                throw exception.InnerException;
            }

            // Only exceptions without an inner one return normally, leaving the caller to rethrow.
            Response = exception.Message;
        }

        /// <summary>
        /// Authorizes this instance and returns Twitter context on completion.
        /// </summary>
        /// <returns>Twitter context (authorizer).</returns>
        protected TwitterContext Authorize()
        {
            // Authenticate using the pre-generated Access Tokens
            var authorizer = Authentication.Authenticate(Configuration.AccessToken, Configuration.AccessTokenSecret);
            // Authenticate doesn't test the tokens, so this check rejects an unauthorized result
            // with the UNAUTHORIZED_USER text. Tokens that fail to decrypt have already thrown
            // inside Authenticate.
            if (authorizer == null || !authorizer.IsAuthorized)
            {
                throw new Exception(Resources.UNAUTHORIZED_USER);
            }

            // Authorize the application
            return new TwitterContext(authorizer);
        }
    }
}
