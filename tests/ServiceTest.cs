using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SocialMediaIntegrationPack;

// The tests point both service addresses, process-wide settings, at their own service.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the social service stand-in on a free loopback port with the README's data file and
/// points both service addresses at it.
/// </summary>
public abstract class ServiceTest : IDisposable
{
    private readonly SocialService.SocialService service;

    protected ServiceTest()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        service = new SocialService.SocialService(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json")), Url);
        Environment.SetEnvironmentVariable("TWITTER_URL", Url);
        Environment.SetEnvironmentVariable("YAMMER_URL", Url);
    }

    protected string Url { get; private set; }

    /// <summary>The configuration entry of a Twitter user: tokens encrypted as the entry holds them.</summary>
    protected static TwitterConfiguration Twitter(string user)
    {
        return new TwitterConfiguration(Authentication.Encrypt(user + "-token"), Authentication.Encrypt(user + "-secret"));
    }

    /// <summary>The configuration entry of a Yammer user.</summary>
    protected static TwitterConfiguration Yammer(string user)
    {
        return new TwitterConfiguration(user + "-token", user + "-secret");
    }

    public void Dispose()
    {
        service.Dispose();
    }
}
