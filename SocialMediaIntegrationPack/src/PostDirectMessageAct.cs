using System;
using LinqToTwitter;
using Microsoft.SystemCenter.Orchestrator.Integration;
using SocialMediaIntegrationPack.Properties;

namespace SocialMediaIntegrationPack
{
    /// <summary>
    /// PostDirectMessageActivity Class
    /// This class is the activity class that will be used to send direct message to the user.
    /// </summary>
    [Activity("Post Direct Message")]
    public class PostDirectMessageAct : TwitterActivity
    {
        /// <summary>
        /// Direct Message User
        /// </summary>
        [ActivityInput("User")]
        public string User { get; set; }

        /// <summary>
        /// The MsgText property is content of the message that will sent to the user.
        /// </summary>
        [ActivityInput("Text")]
        public string MsgText { get; set; }

        /// <summary>
        /// This method will Execute the code to accomplish the goal of this activity.  
        /// The message text is validated and then sent to the user as a direct message.
        /// </summary>
        [ActivityMethod]
        public void Execute()
        {
            try
            {
                // MsgText is not null-checked; null fails here with a NullReferenceException,
                // which is logged and rethrown like the validation errors.
                if (MsgText.Length > STATUS_MAX_LENGTH)
                {
                    throw new ArgumentException(Resources.StatusMaxLengthError);
                }

                if (MsgText.Length == 0)
                {
                    throw new ArgumentException(Resources.StatusMinLengthError);
                }
                if (string.IsNullOrEmpty(User))
                {
                    throw new ArgumentException(Resources.UserNullOtEmptyException);
                }

                // All input checks run before Authorize, so invalid input never reaches the
                // service.
                var ctx = Authorize();

                var result = ctx.NewDirectMessage(User, MsgText);

                // Recipient name and ID come from the service's reply, not from the inputs.
                Response = string.Format(Resources.PostDirectMessageResponse, result.RecipientScreenName, result.ID);
            }
            catch (Exception ex)
            {
                LogException(ex);

                throw;
            }
        }
    }
}
