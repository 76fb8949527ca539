using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using LinqToTwitter;
using Microsoft.SystemCenter.Orchestrator.Integration;
using SocialMediaIntegrationPack.Properties;

namespace SocialMediaIntegrationPack
{
    /// <summary>
    /// Contains methods for retrieving tweets
    /// </summary>
    [Activity("Get Tweets")]
    public class GetTweetAct : TwitterActivity
    {
        protected static readonly int MaximumTweetsCount = 200;
        private StatusType type = StatusType.User;

        #region Inputs

        /// <summary>
        /// Filter tweet results by hash tag('#'), user name('@') or any substring. Optional parameter
        /// </summary>
        [ActivityInput("Filter", Optional = true)]
        public string Filter
        {
            set
            {
                // Null or empty leaves any earlier filter in place. Only the first character picks
                // the kind and each kind is stored separately, so setting Filter twice can leave,
                // say, a hash tag and a text filter both active.
                if (string.IsNullOrEmpty(value)) { return; }
                switch (value[0])
                {
                    case '#':
                        // The prefix is dropped: "#news" filters on "news". A lone "#" gives an
                        // empty tag, which turns tag filtering off.
                        ByHashTag = value.Substring(1);
                        break;
                    case '@':
                        ByUserNameMention = value.Substring(1);
                        break;
                    default:
                        BySubstring = value; 
                        break;
                }
            }
        }

        /// <summary>
        /// Number of attempts to retrieve data. Default value is 3-times retry.
        /// </summary>
        [ActivityInput("Attempts", Default = "3")]
        public string Attempts { get; set; }

        /// <summary>
        /// Search by specific author name
        /// </summary>
        [ActivityInput("Author", Optional = true)]
        public string Author { get; set; }

        /// <summary>
        /// Specify whether tweets are posted by public user or - privately
        /// </summary>
        [ActivityInput("Type", Default = "User", Options = "User,Public")]
        public string Type
        {
            get { return type.ToString(); }
            set
            {
                if (string.IsNullOrEmpty(value)) { throw new Exception(Resources.SPECIFY_STATUS_TYPE); }

                // Exact, case-sensitive match; any other non-empty value, such as "public",
                // selects User.
                if (value == "Public")
                {
                    type = StatusType.Public;
                }
                else
                {
                    type = StatusType.User;
                    // Only this branch sets the request count; choosing Public leaves
                    // TweetsMaximum unchanged.
                    TweetsMaximum = MaximumTweetsCount;
                }
            }
        }
        #endregion Inputs

        #region Outputs
        /// <summary>
        /// Number of tweets found
        /// </summary>
        [ActivityOutput("Tweets Found")]
        public int TweetsFound { get; set; }



        /// <summary>
        /// List of found Tweets
        /// </summary>
        [ActivityOutput]
        public IEnumerable<TweetData> Tweets { get; set; }
        #endregion Outputs

        #region Properties
        /// <summary>
        /// What is the maximum tweets count for on request
        /// </summary>
        protected int TweetsMaximum { get; set; }
        /// <summary>
        /// Filter tweets by raw text substitute
        /// </summary>
        protected string BySubstring { get; set; }

        /// <summary>
        /// Filter by hash tag
        /// </summary>
        protected string ByHashTag { get; set; }

        /// <summary>
        /// Filter by username(entity mentioned in tht tweet)
        /// </summary>
        protected string ByUserNameMention { get; set; }
        #endregion Properties

        // For more details:
        // http://linqtotwitter.codeplex.com/

        /// <summary>
        /// This is whare the magic happens!
        /// Code in this method will be called on the activity execution time.
        /// </summary>
        [ActivityMethod]
        public void Execute()
        {
            if (Configuration == null) { throw new ArgumentException(Resources.CONFIGURATION_MISSING); }

            try
            {
                var twitterContext = Authorize();

                // Entities are requested only when a hash tag or mention filter is set, since
                // those filters read t.Entities.
                var needEntities = !String.IsNullOrEmpty(ByHashTag) || !string.IsNullOrEmpty(ByUserNameMention);

                var tweets = new List<TweetData>();
                int attempts = 0;

                // Attempts must parse as a positive integer; "0", "-1" or "abc" fail before any
                // request is made.
                if (!int.TryParse(Attempts, out attempts) || attempts <= 0)
                {
                    throw new ArgumentException(Resources.INCORRECT_ATTEMPTS);
                }

                var completed = false;
                // With Attempts = 3 the query runs at most three times: attempt goes 1, 2, 3, and
                // the third failure goes to the outer handler.
                int attempt = 1;
                do
                {
                    try
                    {
                        GetTweets(twitterContext, needEntities, TweetsMaximum)
                            .ForEach(tweet => tweets.Add(new TweetData(tweet.User.Identifier.ScreenName, tweet.Text, tweet.CreatedAt)));
                        completed = true; //mark as completes is anything wrang happens we will catch exception bellow
                    }
                    catch (TwitterQueryException ex)
                    {
                        // Only these codes are treated as temporary and retried; any other query
                        // error, or the last attempt's, leaves the loop at once and goes to the outer handler.
                        if (// error occured - incease attempts count
                            ex.HttpError != null && (ex.HttpError.Contains("502") //502: Bad Gateway: Twitter is down or being upgraded.
                            || ex.HttpError.Contains("503") //503: Service Unavailable: The Twitter servers are up, but overloaded with requests. Try again later.
                            || ex.HttpError.Contains("504") //504: Gateway timeout: The Twitter servers are up, but the request couldn't be serviced due to some failure within our stack. Try again later.
                            || ex.HttpError.Contains("509")) //509: Bandwidth Limit Exceeded: The Twitter servers are up, but the request could not be serviced because of the monthly bandwidth limit being exceeded..
                            && attempt < attempts)
                        {
                            attempt++;
                        }
                        else
                        {
                            throw;
                        }
                    }

                } while (!completed && (attempt <= attempts)); //not completed yet && is't not time break up - retry one more time
                  
               

                TweetsFound = tweets.Count;
                Tweets = tweets;
                Response = String.Format(Resources.GetTweetAct_Run_Found_tweets, tweets.Count);
            }
            catch (TwitterQueryException ex)
            {
                Response = ex.HttpError ?? ex.Message;
                if (!string.IsNullOrEmpty(ex.Response.Error))
                {
                    Response += " Twitter reported error: " + ex.Response.Error;
                }

                // A not-found reply counts as an empty result: the activity succeeds with zero
                // tweets and Tweets left unset.
                if (Response.Contains(Resources.GetTweetAct_Run_404))
                {
                    TweetsFound = 0;
                    return; //this one is not a really twitter exception
                }
                if (ex.InnerException != null)
                {
                    // The inner message replaces the whole text built above, including the
                    // reported error.
                    Response = ex.InnerException.Message;
                }
                // This exception is not caught by the handler below, so it never reaches
                // LogException.
                throw new Exception(Response);
            }
            catch (Exception ex)
            {
                LogException(ex);
                throw;
            }
        }

        /// <summary>
        /// Get the List of Tweets with applied filter expression.
        /// This code designed to get chenged by derived class to customize Tweets filtering
        /// </summary>
        /// <param name="twitterContext"></param>
        /// <param name="needEntities"></param>
        /// <param name="tweetCount">Number of tweets to get</param>
        /// <returns></returns>
        protected virtual List<Status> GetTweets(TwitterContext twitterContext, bool needEntities, int tweetCount)
        {
            // Type and Count choose the timeline and how many tweets one request asks for.
            Expression<Func<Status, bool>> fSearchExpression = t =>
                t.Type == type && t.Count == tweetCount
                && (!needEntities || t.IncludeEntities) //add IncludeEntities filter only if needEntities==true
                //filter by #hashtag
                && (string.IsNullOrEmpty(ByHashTag)
                || t.Entities.HashTagEntities.Any(tagObject => tagObject.Tag == ByHashTag))
                //filter by @username mention
                && (string.IsNullOrEmpty(ByUserNameMention)
                || t.Entities.UserMentionEntities.Any(user => user.ScreenName == ByUserNameMention))
                //filter by text
                && (string.IsNullOrEmpty(BySubstring)
                || t.Text.Contains(BySubstring));
            var additionalFilters = GetAdditionalFilters();
            var list = twitterContext.Status
                .Where(fSearchExpression)
                .WhereAll(additionalFilters)
                .Select(tweet => tweet);
            // ToList is where the request actually runs.
            var result = list.ToList();

            // The query itself is passed on, not the list; enumerating it again runs the request
            // again.
            AfterSearchComplete(list);

            return result;
        }

        /// <summary>
        /// Some additional conditions that should be applied to by tweet search.
        /// Try to not use nested Filtering expressions here!
        /// </summary>
        /// <returns></returns>
        protected virtual IEnumerable<Expression<Func<Status, bool>>> GetAdditionalFilters()
        {
            // Keeps the list non-empty even when no author is given.
            Expression<Func<Status, bool>> expressionAlwaysTrue = tweet => tweet != null;
            var additionalFilters = new List<Expression<Func<Status, bool>>> {expressionAlwaysTrue};
            //specific author
            if (!string.IsNullOrEmpty(Author))
            {
                // Added only when Author is set.
                Expression<Func<Status, bool>> authorFilter = tweet => tweet.User.Identifier.ScreenName == Author;
                additionalFilters.Add(authorFilter);
            }
            return additionalFilters;
        }

        /// <summary>
        /// Every piece of logic that works with the query execution result goes here
        /// </summary>
        /// <param name="result"></param>
        protected virtual void AfterSearchComplete(IQueryable<Status> result)
        {
        }
    }
}
