/*
 * Runs the Twitter activities against the service that TWITTER_URL points to, with each activity
 * set up for one user through the inherited Twitter helper. Most tests use that service as it
 * stands. Answer starts a local HttpListener that returns a fixed status and fixed bodies, which
 * lets tests check retries, error reporting and date handling. Answer and the not-found test both
 * change TWITTER_URL. Post is a shortcut that sends a direct message from alice.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using SocialMediaIntegrationPack;
using SocialMediaIntegrationPack.Properties;
using Xunit;

public class TwitterTests : ServiceTest
{
    [Fact]
    public void GetTweetsWithHashTagFilterReturnsOnlyTaggedTweets()
    {
        // Attempts is given as a string, and the activity parses it. With the "#news" filter the
        // test expects only these two tweets, in this order.
        var act = new GetTweetAct { Configuration = Twitter("alice"), Attempts = "3", Type = "Public", Filter = "#news" };
        act.Execute();
        Assert.Equal(new[] { "Quiet day #news", "Release notes are out #news" }, act.Tweets.Select(t => t.Text));
    }

    [Fact]
    public void GetDirectMessagesReadsSentOrInbox()
    {
        var sent = new GetDirectMessagesAct { Configuration = Twitter("alice"), Attempts = "1", QueryType = "Sent" };
        sent.Execute();
        var inbox = new GetDirectMessagesAct { Configuration = Twitter("alice"), Attempts = "1", QueryType = "Inbox" };
        inbox.Execute();
        Assert.Equal("Yes, at noon.", Assert.Single(sent.Messages).Text);
        Assert.Equal("bob", Assert.Single(inbox.Messages).Author);
    }

    [Fact]
    public void DirectMessagesMonitorReportsEachNewMessageOnce()
    {
        var monitor = new DirectMessagesMonitorAct { Configuration = Twitter("bob"), Attempts = "1", QueryType = "Inbox" };
        // The first run reports nothing, so messages already in bob's inbox count as seen.
        monitor.Execute();
        Assert.Equal(0, monitor.MessagesFound);
        Thread.Sleep(1100); // the service's dates have whole seconds
        // The message goes from alice to bob, after the monitor's first run.
        Post("bob", "Are you there?");
        monitor.Execute();
        Assert.Equal("Are you there?", Assert.Single(monitor.Messages).Text);
        // A third run with nothing new reports zero, so each message is reported only once.
        monitor.Execute();
        Assert.Equal(0, monitor.MessagesFound);
    }

    [Fact]
    public void DirectMessagesMonitorReportsAMessageThatArrivesJustAfterItsQuery()
    {
        // The date is one minute ahead, in the created_at format the activities parse, so the
        // message is newer than the monitor's query time.
        string date = DateTime.UtcNow.AddMinutes(1).ToString("ddd MMM dd HH:mm:ss '+0000' yyyy", CultureInfo.InvariantCulture);
        var monitor = new DirectMessagesMonitorAct { Configuration = Twitter("bob"), Attempts = "1", QueryType = "Inbox" };
        // The first request gets "[]" and every later request gets the message. The first run
        // finds nothing, and the second must still report the message even though its date is
        // later than that query.
        using (Answer(200, "[]", "[{'id':9,'text':'Late','created_at':'" + date + "','sender_screen_name':'alice','recipient_screen_name':'bob'}]"))
        {
            monitor.Execute();
            monitor.Execute();
        }
        Assert.Equal("Late", Assert.Single(monitor.Messages).Text);
    }

    [Fact]
    public void AnOverloadOnEveryAttemptIsAnError()
    {
        // Every request gets 503. With two attempts both fail, and the status code must appear in
        // the exception message.
        using (Answer(503, "{}"))
        {
            var tweets = new GetTweetAct { Configuration = Twitter("alice"), Attempts = "2" };
            Assert.Contains("503", Assert.Throws<Exception>(() => tweets.Execute()).Message);
            var messages = new GetDirectMessagesAct { Configuration = Twitter("alice"), Attempts = "2" };
            Assert.Contains("503", Assert.Throws<Exception>(() => messages.Execute()).Message);
        }
    }

    [Fact]
    public void PostDirectMessageReportsRecipientAndIdAndReachesTheInbox()
    {
        // The expected response names the recipient and the new message id, which is 3 on this
        // service.
        Assert.Equal(string.Format(Resources.PostDirectMessageResponse, "bob", 3), Post("bob", "See you").Response);
        var inbox = new GetDirectMessagesAct { Configuration = Twitter("bob"), Attempts = "1", QueryType = "Inbox" };
        inbox.Execute();
        Assert.Contains(inbox.Messages, m => m.Author == "alice" && m.Text == "See you");
        // An unknown recipient fails with 404; ThrowsAny also accepts exception types derived from
        // Exception.
        Assert.Contains("404", Assert.ThrowsAny<Exception>(() => Post("nobody", "Hello")).Message);
    }

    [Fact]
    public void PostDirectMessageChecksTheText()
    {
        // 141 characters is one over the 140-character limit.
        Assert.Equal(Resources.StatusMaxLengthError, Assert.Throws<ArgumentException>(() => Post("bob", new string('a', 141))).Message);
        Assert.Equal(Resources.StatusMinLengthError, Assert.Throws<ArgumentException>(() => Post("bob", "")).Message);
    }

    [Fact]
    public void AttemptsMustBeAPositiveNumber()
    {
        var tweets = new GetTweetAct { Configuration = Twitter("alice"), Attempts = "0" };
        // Both "0" and the non-number "many" give the same INCORRECT_ATTEMPTS message.
        Assert.Equal(Resources.INCORRECT_ATTEMPTS, Assert.Throws<ArgumentException>(() => tweets.Execute()).Message);
        var messages = new GetDirectMessagesAct { Configuration = Twitter("alice"), Attempts = "many" };
        Assert.Equal(Resources.INCORRECT_ATTEMPTS, Assert.Throws<ArgumentException>(() => messages.Execute()).Message);
    }

    [Fact]
    public void NotFoundCountsAsNoTweetsButAnUnknownTokenIsAnError()
    {
        var unknown = new GetTweetAct { Configuration = Twitter("nobody"), Attempts = "3" };
        // An unknown user gets 401, which stays an error even with three attempts.
        Assert.Contains("401", Assert.Throws<Exception>(() => unknown.Execute()).Message);

        // The "missing/" path makes the service answer not found, which the activity reports as
        // zero tweets.
        Environment.SetEnvironmentVariable("TWITTER_URL", Url + "missing/");
        var notFound = new GetTweetAct { Configuration = Twitter("alice"), Attempts = "3" };
        notFound.Execute();
        Assert.Equal(0, notFound.TweetsFound);
    }

    /// <summary>
    /// Points TWITTER_URL at a listener that answers with the status and the bodies in turn,
    /// repeating the last one.
    /// </summary>
    private HttpListener Answer(int status, params string[] bodies)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(Url + "answer/");
        listener.Start();
        Environment.SetEnvironmentVariable("TWITTER_URL", Url + "answer/");
        // The background thread answers requests until the listener is closed; then GetContext
        // throws and the loop ends.
        new Thread(() =>
        {
            try
            {
                for (int served = 0; ; served++)
                {
                    HttpListenerResponse response = listener.GetContext().Response;
                    response.StatusCode = status;
                    // The index stops at the last body. With bodies "[]" and "[x]", request 0 gets
                    // "[]" and every later request gets "[x]".
                    byte[] body = Encoding.UTF8.GetBytes(bodies[Math.Min(served, bodies.Length - 1)]);
                    response.OutputStream.Write(body, 0, body.Length);
                    response.Close();
                }
            }
            catch (Exception)
            {
                // the listener was closed
            }
        }) { IsBackground = true }.Start();
        // The caller disposes the listener with using, which also ends the serving thread.
        return listener;
    }

    /// <summary>
    /// The sender is always alice, and user is the recipient. Execute runs before return, so
    /// validation errors reach the caller.
    /// </summary>
    private static PostDirectMessageAct Post(string user, string text)
    {
        var act = new PostDirectMessageAct { Configuration = Twitter("alice"), User = user, MsgText = text };
        act.Execute();
        return act;
    }
}
