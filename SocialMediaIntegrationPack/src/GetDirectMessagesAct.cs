/*
 * Runs one direct message query against Twitter, retrying on gateway-style errors, and exposes the
 * matches as activity outputs. Execute authorizes through the base class, validates Attempts, then
 * calls GetDirectMessages in a loop. GetDirectMessages combines a sent-or-received predicate with
 * the filters from GetAdditionalFilters, then passes the loaded list to AfterSearchComplete. These
 * two virtual hooks let a subclass filter and record results. Errors are written to Response and
 * rethrown, except a 404-like reply, which yields zero messages without throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SystemCenter.Orchestrator.Integration;
using LinqToTwitter;
using System.Linq.Expressions;
using SocialMediaIntegrationPack.Properties;

namespace SocialMediaIntegrationPack
{
    /// <summary>
    /// Represents activity, allowing searching for the tweet which user received.
    /// </summary>
    [Activity("Get Direct Messages")]
    public class GetDirectMessagesAct : TwitterActivity
    {
        /// <summary>
        /// Set only through the QueryType setter; it keeps the enum's default value until that
        /// setter runs.
        /// </summary>
        private DirectMessageType queryType;

        /// <summary>
        /// Kept as raw text from the activity input and parsed only in Execute.
        /// </summary>
        private string attempts;
        /// <summary>
        /// List of tweets, found by this specific twitter search.
        /// </summary>
        [ActivityOutput]
        public List<TweetData> Messages { get; set; }

        /// <summary>
        /// The number of the messages which was found.
        /// </summary>
        [ActivityOutput]
        public int MessagesFound { get; set; }

        /// <summary>
        /// Gets or sets the query type.
        /// </summary>
        /// <value>The query type.</value>
        [ActivityInput("Messages Sent", Default = "Sent", Options = "Sent,Inbox")]
        public string QueryType
        {
            get { return queryType.ToString(); }
            set
            {
                if (string.IsNullOrEmpty(value)) throw new ArgumentException("Specify query type for direct messages search.");
                // Any value other than exactly "Sent" (case-sensitive), for example "Inbox" or
                // "sent", selects received messages.
                queryType = value == "Sent" ? DirectMessageType.SentBy : DirectMessageType.SentTo;
            }
        }

        /// <summary>
        /// Gets or sets the attempts.
        /// </summary>
        /// <value>The attempts.</value>
        [ActivityInput("Attempts", Default = "1")]
        public string Attempts
        {
            get { return attempts; }
            set { attempts = value; }
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        [ActivityMethod]
        public void Execute()
        {
            try
            {
                // Authorize throws when the stored tokens don't yield an authorized context; that
                // lands in the general catch below.
                TwitterContext twitterContext = Authorize();//Authorizing user

                //Result of the search
                var directMessages = new List<TweetData>();

                //Number of the tries to execute query
                var attemptsNumber = 0;

                //It is intended to try for couple of time if twitter does not work to give it
                //the second chance to execute query.
                if (!Int32.TryParse(Attempts, out attemptsNumber) || attemptsNumber <= 0)
                {
                    // Thrown inside the outer try, so it goes through LogException like any other
                    // error that isn't a TwitterQueryException.
                    throw new ArgumentException(Resources.INCORRECT_ATTEMPTS);
                }
                bool completed = false;
                // Counts the attempt in progress, starting at 1, and is compared with
                // attemptsNumber before each retry.
                int currentAttempts = 1;
                //We shall try to execute our search {attemptsNumber} times.
                do
                {                    
                    try
                    {
                        // Messages are added only after the query has fully returned, so a failed
                        // attempt adds nothing and a retry doesn't append duplicates.
                        List<DirectMessage> messages = GetDirectMessages(twitterContext);
                        messages.ForEach(tweet => directMessages.Add(new TweetData(
                                                 tweet.SenderScreenName,
                                                 tweet.Text,
                                                 tweet.CreatedAt)));
                        completed = true;
                    }
                    catch (TwitterQueryException ex)
                    {                        
                        // Retries at once, with no delay, only when the HTTP error text mentions
                        // 502, 503, 504 or 509 and attempts remain. With Attempts = 3 and repeated
                        // 503s, tries 1 and 2 raise currentAttempts to 2 and 3, and the third
                        // failure is rethrown. Any other error is rethrown immediately.
                        if (ex.HttpError != null && (ex.HttpError.Contains("502") || ex.HttpError.Contains("503") || ex.HttpError.Contains("504") || ex.HttpError.Contains("509"))
                            && currentAttempts < attemptsNumber)
                        {
                            // A retry is taken only while currentAttempts < attemptsNumber, so the
                            // loop's second test never ends it alone; the loop exits through
                            // completed or a throw.
                            currentAttempts++;                            
                        }
                        else
                        {
                            throw;
                        }                        
                    }
                } while (!completed && currentAttempts <= attemptsNumber);

                // The outputs are set only on success; the error paths below leave Messages
                // untouched.
                MessagesFound = directMessages.Count;
                Messages = directMessages;

                Response = String.Format(Resources.GetTweetAct_Run_Found_tweets, MessagesFound);
            }
            catch (TwitterQueryException exception)
            {
                // HttpError is preferred over the exception message, with Twitter's own error text
                // appended when present.
                Response = exception.HttpError ?? exception.Message;
                if (!String.IsNullOrEmpty(exception.Response.Error))
                {
                    Response += " Twitter reported error: " + exception.Response.Error;
                }

                // A reply containing the 404 resource text counts as an empty result.
                // MessagesFound becomes 0 and the method returns normally, leaving Messages as it
                // was.
                if (Response.Contains(Resources.GetTweetAct_Run_404))
                {
                    MessagesFound = 0;
                    return;
                }

                // An inner exception's message replaces everything built above, including the
                // appended Twitter error.
                if (exception.InnerException != null) Response = exception.InnerException.Message;

                // Thrown from inside a catch clause, so the general catch below doesn't see it and
                // LogException isn't called on this path.
                throw new Exception(Response);
            }
            catch (Exception exception)
            {
                // LogException sets Response and itself throws the inner exception when there is
                // one, so the rethrow below runs only for exceptions without an inner one.
                LogException(exception);

                throw;
            }
        }

        /// <summary>
        /// Gets the direct messages using given twitter context.
        /// </summary>
        /// <param name="twitterContext">The twitter context.</param>
        /// <returns>List of direct messages.</returns>
        protected virtual List<DirectMessage> GetDirectMessages(TwitterContext twitterContext)
        {
            // Selects sent or received messages according to queryType, read from this instance
            // when the query runs.
            Expression<Func<DirectMessage, bool>> dmPredicate = dm => dm.Type == this.queryType;
            // The type predicate is combined with the overridable GetAdditionalFilters, which the
            // monitor subclass extends.
            var query = twitterContext.DirectMessage.Where(dmPredicate).WhereAll(GetAdditionalFilters());

            var queryResult = query.Select(tweet => tweet);

            // ToList executes the request once; AfterSearchComplete receives the in-memory list,
            // so its work doesn't start a second query.
            var result = queryResult.ToList();

            AfterSearchComplete(result.AsQueryable());

            return result;
        }

        /// <summary>
        /// Gets the additional filters.
        /// </summary>
        /// <returns></returns>
        protected virtual IEnumerable<Expression<Func<DirectMessage, bool>>> GetAdditionalFilters()
        {
            // The default filter only drops null entries; the monitor appends its own filter to
            // this list instead of replacing it.
            return new List<Expression<Func<DirectMessage, bool>>> { dm => dm != null };
        }

        /// <summary>
        /// Callback which allows to process search results before returning.
        /// </summary>
        /// <param name="result">The result.</param>
        protected virtual void AfterSearchComplete(IQueryable<DirectMessage> result)
        {

        }
    }
}
