using System.Collections.Generic;
using Microsoft.SystemCenter.Orchestrator.Integration;

namespace SocialMediaIntegrationPack
{
    /// <summary>
    /// The message list of Yammer's messages JSON.
    /// </summary>
    public class YammerMessages
    {
        public List<YammerMessage> Messages { get; set; }
    }

    /// <summary>
    /// A Yammer message as the messages JSON gives it, published as activity outputs.
    /// </summary>
    [ActivityData("Yammer Message")]
    public class YammerMessage
    {
        [ActivityOutput("Message ID")]
        public long Id { get; set; }

        [ActivityOutput("Sender ID")]
        public long SenderId { get; set; }

        /// <summary>
        /// The service's date string, e.g. "2012/08/30 18:49:12 +0000".
        /// </summary>
        [ActivityOutput("Created At")]
        public string CreatedAt { get; set; }

        public YammerMessageBody Body { get; set; }

        [ActivityOutput("Text")]
        public string Text
        {
            get { return Body == null ? null : Body.Plain; }
        }
    }

    public class YammerMessageBody
    {
        public string Plain { get; set; }
    }
}
