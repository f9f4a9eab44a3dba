// The test kit: a phone with a new data folder (HOME) whose app settings point at a back-end stand-in started in-process on a free
// 127.0.0.1 port; Launch starts a head on the console screen. Everything printed (screen, toasts, server log) goes to Output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.ViewModel;
using Common.CoreStandard.WebService;
using Server;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Phone : IDisposable
{
    readonly TextWriter _console = Console.Out;

    public Phone()
    {
        Console.SetOut(TextWriter.Synchronized(Output));
        Server = ServerHost.Start();
        Home = Directory.CreateTempSubdirectory("phone").FullName;
        Environment.SetEnvironmentVariable("HOME", Home);
        Settings.Ticket = null;
        Settings.Url = Server.BaseUrl;
        Settings.Urls = new List<UrlSettingsViewModel.WebServiceURLViewModel>
        {
            new() { Title = "Stand-in", WebServiceUrl = Server.BaseUrl, FullWebServiceUrl = Server.BaseUrl, IsCurrent = true },
        };
        Settings.DepositSignUrl = Server.BaseUrl + "/depositsign";
    }

    public ServerHost Server { get; }

    public string Home { get; }

    public StringWriter Output { get; } = new();

    public ConsoleScreen Screen { get; private set; }

    /// <summary>Starts the head (an assembly with a MainLauncher activity) and waits until its first page has settled.</summary>
    public ConsoleScreen Launch(Assembly head)
    {
        Screen = ConsoleScreen.Launch(head, Home, Output);
        Screen.Send(null);
        return Screen;
    }

    /// <summary>The calls the server has had so far, read under its lock, as the app may still be calling.</summary>
    public List<Request> Requests()
    {
        lock (Server.Store)
            return new List<Request>(Server.Store.Requests);
    }

    /// <summary>Signs out, so that nothing of this session reaches the next phone, and stops the app and the server.</summary>
    public void Dispose()
    {
        Screen?.Invoke(LoginHelper.Logout);
        Screen?.Quit();
        Server.Dispose();
        Console.SetOut(_console);
        try { Directory.Delete(Home, true); }
        catch (IOException) { }
    }
}
