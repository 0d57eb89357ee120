using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Unity.U2D.Welcome;
using Xunit;

// The engine stand-in keeps global state (live objects, time, the console), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WelcomeTests
{
    [Fact]
    public void Open2DLandingPage_OpensTheHelpLinkAddress()
    {
        var help = typeof(Welcome2DScript).GetCustomAttribute<HelpURLAttribute>();
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try { Welcome2DScript.Open2DLandingPage(); }
        finally { Console.SetOut(console); }

        Assert.Equal($"[Application] OpenURL {help.URL}", output.ToString().Trim());
    }
}
