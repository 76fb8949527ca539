/*
 * Runs the Yammer activities against the service, with each activity set up for one user through
 * the inherited Yammer helper. Post sends a message from alice with an id type and an id. The
 * tests read messages back as bob, follow new messages with the monitor, and check text
 * validation, id validation and unknown tokens.
 */
using System;
using System.Linq;
using System.Threading;
using SocialMediaIntegrationPack;
using SocialMediaIntegrationPack.Properties;
using Xunit;

public class YammerTests : ServiceTest
{
    [Fact]
    public void PostedMessageComesBackFromGetMessages()
    {
        long id = Post("Hello", "None", null).Messages.Single().Id;
        var get = new YammerGetMessagesAct { Configuration = Yammer("bob") };
        get.Execute();
        // The new message comes first and existing message 1 second, so the newest is listed
        // first.
        Assert.Equal(new[] { id, 1 }, get.Messages.Select(m => m.Id));
        Assert.Equal("Hello", get.Messages[0].Text);
    }

    [Fact]
    public void ReplyNeedsAnExistingMessage()
    {
        // Message 1 exists, so the reply succeeds; replying to message 99 fails with 404.
        Assert.Equal("Agreed", Post("Agreed", "replied_to_id", "1").Messages.Single().Text);
        Assert.Contains("404", Assert.Throws<Exception>(() => Post("Agreed", "replied_to_id", "99")).Message);
    }

    [Fact]
    public void MonitorReportsOnlyMessagesNewerThanItsStartThenItsLastMessage()
    {
        // The first run only records a starting point. Later runs report only messages newer than
        // the last one already reported, so the group post shows "Second" alone.
        var monitor = new YammerMessagesMonitorAct { Configuration = Yammer("bob") };
        monitor.Execute();
        Assert.Empty(monitor.Messages);
        Thread.Sleep(1100); // the service's dates have whole seconds
        Post("First", "None", null);
        monitor.Execute();
        Assert.Equal("First", Assert.Single(monitor.Messages).Text);
        Post("Second", "group_id", "10");
        monitor.Execute();
        Assert.Equal("Second", Assert.Single(monitor.Messages).Text);
    }

    [Fact]
    public void PostChecksTextAndId()
    {
        Assert.Equal(Resources.StatusMinLengthError, Assert.Throws<ArgumentException>(() => Post("", "None", null)).Message);
        // An id type that needs an id rejects null, while "None" accepts it.
        Assert.Equal(Resources.INCORRECT_ID, Assert.Throws<ArgumentException>(() => Post("Hi", "direct_to_id", null)).Message);
    }

    [Fact]
    public void AnUnknownTokenIsAnError()
    {
        var get = new YammerGetMessagesAct { Configuration = Yammer("nobody") };
        Assert.Contains("401", Assert.Throws<Exception>(() => get.Execute()).Message);
    }

    private static YammerPostMessageAct Post(string text, string idType, string id)
    {
        var act = new YammerPostMessageAct { Configuration = Yammer("alice"), Text = text, IdType = idType, Id = id };
        act.Execute();
        return act;
    }
}
