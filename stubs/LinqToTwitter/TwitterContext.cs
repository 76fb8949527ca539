// Replacement for LinqToTwitter (no version of it is served here): the context, queries and
// entities that the pack calls. Status and DirectMessage are queryable: on enumeration the request
// parameters are read from the where-clauses, the Twitter service is called, the parameters are set
// on every result and then the whole query runs on the results in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Authenticators;

namespace LinqToTwitter
{
    /// <summary>
    /// LinqToTwitter's StatusType has more kinds, such as Home and Mentions; this stub has only
    /// Public and User, and GetStatuses fetches the user timeline for any Type other than Public.
    /// </summary>
    public enum StatusType { Public, User }

    /// <summary>
    /// This stub has only these two kinds, fewer than LinqToTwitter's DirectMessageType;
    /// GetDirectMessages reads the received messages for any Type other than SentBy.
    /// </summary>
    public enum DirectMessageType { SentBy, SentTo }

    public class UserIdentifier
    {
        public string ScreenName { get; set; }
    }

    public class User
    {
        public UserIdentifier Identifier { get; set; }
    }

    public class HashTagEntity
    {
        public string Tag { get; set; }
    }

    public class UserMentionEntity
    {
        public string ScreenName { get; set; }
    }

    public class Entities
    {
        public List<HashTagEntity> HashTagEntities { get; set; }
        public List<UserMentionEntity> UserMentionEntities { get; set; }
    }

    public class Status
    {
        public StatusType Type { get; set; }
        public int Count { get; set; }
        public bool IncludeEntities { get; set; }
        public string Text { get; set; }
        public DateTime CreatedAt { get; set; }
        public User User { get; set; }
        public Entities Entities { get; set; }
    }

    public class DirectMessage
    {
        public DirectMessageType Type { get; set; }
        public ulong ID { get; set; }
        public string Text { get; set; }
        public DateTime CreatedAt { get; set; }
        public string SenderScreenName { get; set; }
        public string RecipientScreenName { get; set; }
    }

    public class TwitterErrorDetails
    {
        /// <summary>The error text that the service reported.</summary>
        public string Error { get; set; }
    }

    public class TwitterQueryException : Exception
    {
        public TwitterQueryException(string message, Exception inner) : base(message, inner)
        {
            Response = new TwitterErrorDetails();
        }

        /// <summary>The status code and its text, e.g. "404 Not Found".</summary>
        public string HttpError { get; set; }

        public TwitterErrorDetails Response { get; set; }
    }

    public class TwitterContext
    {
        /// <summary>The service's address: the TWITTER_URL setting, else the real service.</summary>
        public static string BaseUrl
        {
            // This stub takes the address from the TWITTER_URL environment variable; LinqToTwitter
            // reads no such variable.
            get { return Environment.GetEnvironmentVariable("TWITTER_URL") ?? "https://api.twitter.com/"; }
        }

        private readonly ITwitterAuthorizer authorizer;

        public TwitterContext(ITwitterAuthorizer authorizer)
        {
            this.authorizer = authorizer;
        }

        public IQueryable<Status> Status
        {
            get { return new TwitterQuery<Status>(new[] { "Type", "Count" }, GetStatuses).Root; }
        }

        public IQueryable<DirectMessage> DirectMessage
        {
            get { return new TwitterQuery<DirectMessage>(new[] { "Type" }, GetDirectMessages).Root; }
        }

        public DirectMessage NewDirectMessage(string user, string text)
        {
            var request = new RestRequest("1/direct_messages/new.json", Method.POST);
            request.AddParameter("screen_name", user);
            request.AddParameter("text", text);
            return ToDirectMessage(Send(request));
        }

        private IEnumerable<Status> GetStatuses(IDictionary<string, object> parameters)
        {
            object type, count;
            parameters.TryGetValue("Type", out type);
            var request = new RestRequest(Equals(type, (int)StatusType.Public) ? "1/statuses/public_timeline.json" : "1/statuses/user_timeline.json");
            if (parameters.TryGetValue("Count", out count) && (int)count > 0)
            {
                request.AddParameter("count", count);
            }
            request.AddParameter("include_entities", "true");
            return ((JArray)Send(request)).Select(tweet => new Status
            {
                IncludeEntities = true,
                Text = (string)tweet["text"],
                CreatedAt = ParseDate(tweet["created_at"]),
                User = new User { Identifier = new UserIdentifier { ScreenName = (string)tweet["user"]["screen_name"] } },
                Entities = new Entities
                {
                    HashTagEntities = tweet["entities"]["hashtags"].Select(tag => new HashTagEntity { Tag = (string)tag["text"] }).ToList(),
                    UserMentionEntities = tweet["entities"]["user_mentions"].Select(user => new UserMentionEntity { ScreenName = (string)user["screen_name"] }).ToList()
                }
            });
        }

        private IEnumerable<DirectMessage> GetDirectMessages(IDictionary<string, object> parameters)
        {
            object type;
            parameters.TryGetValue("Type", out type);
            var request = new RestRequest(Equals(type, (int)DirectMessageType.SentBy) ? "1/direct_messages/sent.json" : "1/direct_messages.json");
            return ((JArray)Send(request)).Select(ToDirectMessage);
        }

        private static DirectMessage ToDirectMessage(JToken message)
        {
            return new DirectMessage
            {
                ID = (ulong)message["id"],
                Text = (string)message["text"],
                CreatedAt = ParseDate(message["created_at"]),
                SenderScreenName = (string)message["sender_screen_name"],
                RecipientScreenName = (string)message["recipient_screen_name"]
            };
        }

        /// <summary>Twitter's dates, e.g. "Wed Aug 27 13:08:45 +0000 2008", as UTC.</summary>
        private static DateTime ParseDate(JToken date)
        {
            return DateTime.ParseExact((string)date, "ddd MMM dd HH:mm:ss '+0000' yyyy", CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        private JToken Send(RestRequest request)
        {
            InMemoryCredentials credentials = authorizer.Credentials;
            var client = new RestClient(BaseUrl)
            {
                Authenticator = OAuth1Authenticator.ForProtectedResource(credentials.ConsumerKey, credentials.ConsumerSecret,
                    credentials.OAuthToken, credentials.AccessToken)
            };
            return JToken.Parse(Execute(client, request).Content);
        }

        /// <summary>Runs the request; a transport failure or an error status throws TwitterQueryException.</summary>
        internal static IRestResponse Execute(RestClient client, RestRequest request)
        {
            IRestResponse response = client.Execute(request);
            if (response.ResponseStatus != ResponseStatus.Completed)
            {
                throw new TwitterQueryException(response.ErrorMessage, response.ErrorException) { HttpError = response.ErrorMessage };
            }
            int code = (int)response.StatusCode;
            if (code >= 200 && code < 300)
            {
                return response;
            }
            string httpError = code + " " + response.StatusDescription;
            var exception = new TwitterQueryException(httpError, null) { HttpError = httpError };
            try
            {
                exception.Response.Error = (string)JObject.Parse(response.Content)["error"];
            }
            catch (Newtonsoft.Json.JsonException)
            {
            }
            throw exception;
        }
    }

    /// <summary>A query over one of the service's lists; see the top of this file.</summary>
    internal class TwitterQuery<T> : IQueryProvider
    {
        private readonly string[] parameterNames;
        private readonly Func<IDictionary<string, object>, IEnumerable<T>> fetch;

        public TwitterQuery(string[] parameterNames, Func<IDictionary<string, object>, IEnumerable<T>> fetch)
        {
            this.parameterNames = parameterNames;
            this.fetch = fetch;
            Root = new Query<T>(this, null);
        }

        public IQueryable<T> Root { get; private set; }

        public IQueryable CreateQuery(Expression expression)
        {
            return (IQueryable)Activator.CreateInstance(typeof(Query<>).MakeGenericType(expression.Type.GetGenericArguments()[0]), this, expression);
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new Query<TElement>(this, expression);
        }

        public object Execute(Expression expression)
        {
            return Execute<object>(expression);
        }

        public TResult Execute<TResult>(Expression expression)
        {
            var finder = new ParameterFinder(parameterNames);
            finder.Visit(expression);
            List<T> results = fetch(finder.Values).ToList();
            foreach (KeyValuePair<string, object> parameter in finder.Values)
            {
                var property = typeof(T).GetProperty(parameter.Key);
                object value = property.PropertyType.IsEnum ? Enum.ToObject(property.PropertyType, parameter.Value)
                    : Convert.ChangeType(parameter.Value, property.PropertyType);
                results.ForEach(result => property.SetValue(result, value));
            }
            IQueryable local = results.AsQueryable();
            Expression inMemory = new RootReplacer(Root, local).Visit(expression);
            return typeof(TResult) != typeof(object) && typeof(IEnumerable).IsAssignableFrom(typeof(TResult))
                ? (TResult)(object)local.Provider.CreateQuery(inMemory)
                : (TResult)local.Provider.Execute(inMemory);
        }

        /// <summary>Collects member == value comparisons on the query's element type.</summary>
        private class ParameterFinder : ExpressionVisitor
        {
            private readonly string[] names;
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

            public ParameterFinder(string[] names)
            {
                this.names = names;
            }

            protected override Expression VisitBinary(BinaryExpression node)
            {
                if (node.NodeType == ExpressionType.Equal)
                {
                    Take(node.Left, node.Right);
                    Take(node.Right, node.Left);
                }
                return base.VisitBinary(node);
            }

            private void Take(Expression member, Expression value)
            {
                while (member.NodeType == ExpressionType.Convert)
                {
                    member = ((UnaryExpression)member).Operand;
                }
                var access = member as MemberExpression;
                if (access != null && access.Expression is ParameterExpression && access.Member.DeclaringType == typeof(T)
                    && names.Contains(access.Member.Name) && !new ParameterSeeker().Seeks(value))
                {
                    Values[access.Member.Name] = Expression.Lambda(value).Compile().DynamicInvoke();
                }
            }
        }

        private class ParameterSeeker : ExpressionVisitor
        {
            private bool found;

            public bool Seeks(Expression expression)
            {
                Visit(expression);
                return found;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                found = true;
                return node;
            }
        }

        private class RootReplacer : ExpressionVisitor
        {
            private readonly IQueryable root, local;

            public RootReplacer(IQueryable root, IQueryable local)
            {
                this.root = root;
                this.local = local;
            }

            protected override Expression VisitConstant(ConstantExpression node)
            {
                return node.Value == root ? Expression.Constant(local, typeof(IQueryable<T>)) : node;
            }
        }
    }

    internal class Query<T> : IOrderedQueryable<T>
    {
        private readonly IQueryProvider provider;

        public Query(IQueryProvider provider, Expression expression)
        {
            this.provider = provider;
            Expression = expression ?? Expression.Constant(this);
        }

        public Type ElementType { get { return typeof(T); } }
        public Expression Expression { get; private set; }
        public IQueryProvider Provider { get { return provider; } }

        public IEnumerator<T> GetEnumerator()
        {
            return provider.Execute<IEnumerable<T>>(Expression).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
