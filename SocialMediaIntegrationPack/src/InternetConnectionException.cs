using System;

namespace SocialMediaIntegrationPack
{
    /// <summary>
    /// Represents a internet connection error.
    /// </summary>
    public class InternetConnectionException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InternetConnectionException" /> class.
        /// </summary>
        public InternetConnectionException()
        {
        }
    }
}
