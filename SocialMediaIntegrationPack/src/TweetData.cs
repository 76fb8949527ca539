/*
 * Holds one item's author, text and creation time, set once by the constructor and fixed for other
 * classes by the private setters; each ActivityOutput name is the label its value is published
 * under.
 */
using System;
using Microsoft.SystemCenter.Orchestrator.Integration;

namespace SocialMediaIntegrationPack
{
    /// <summary>
    /// A found tweet or direct message, published as activity outputs.
    /// </summary>
    [ActivityData("Tweet")]
    public class TweetData
    {
        public TweetData(string author, string text, DateTime createdAt)
        {
            Author = author;
            Text = text;
            CreatedAt = createdAt;
        }

        [ActivityOutput("Author")]
        public string Author { get; private set; }

        [ActivityOutput("Text")]
        public string Text { get; private set; }

        [ActivityOutput("Created At")]
        public DateTime CreatedAt { get; private set; }
    }
}
