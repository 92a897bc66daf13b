/*
 * Sets up the shared test environment for the phone tests. A fixture starts a local HTTP storage
 * server on a free loopback port with a fresh temporary data folder, then points http_proxy at
 * that server. A collection with parallelization disabled shares the fixture across the tests.
 * Each test's base constructor empties isolated storage and resets settings, license and user
 * name. Run feeds an action script to the emulator and returns what the emulator printed.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.Sockets;
using Draw2Me;
using Microsoft.AspNetCore.Builder;
using Microsoft.Phone.Marketplace;
using Phone;
using Xunit;

[CollectionDefinition("Phone", DisableParallelization = true)]
public class PhoneCollection : ICollectionFixture<Storage> { }

// The storage server stand-in on a free port, reached through http_proxy as the start command reaches it.
public class Storage : IDisposable
{
    public readonly string Data = Path.Combine(Path.GetTempPath(), "draw2me-tests-" + Guid.NewGuid());
    readonly WebApplication server;

    public Storage()
    {
        // Binding to port 0 lets the operating system choose a free port, which is read back and
        // released so the server can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = StorageServer.Start(port, Data);
        // The variable is process-wide, which is one reason the collection must not run in
        // parallel with others.
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
    }

    public void Dispose()
    {
        server.StopAsync().Wait();
        // Deleting recursively removes everything the server wrote during the run.
        Directory.Delete(Data, true);
    }
}

// Each test starts the app anew on an empty phone, in trial, and drives it with the start program's actions.
[Collection("Phone")]
public abstract class PhoneTest
{
    protected const string StartRecording = """
        tap btnRecordDraw
        tap ApplicationBar.Buttons[0]
        wait 3300

        """;

    /// <summary>
    /// Record adds one stroke to StartRecording, going down at (10,10), moving and lifting at
    /// (30,30), then taps the first application bar button again.
    /// </summary>
    protected const string Record = StartRecording + """
        touch down 1 10 10
        wait 200
        touch move 1 20 20
        touch up 1 30 30
        tap ApplicationBar.Buttons[0]
        wait 300

        """;

    protected PhoneTest()
    {
        using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
        {
            foreach (string file in store.GetFileNames())
            {
                store.DeleteFile(file);
            }
        }
        IsolatedStorageSettings.Reset();
        LicenseInformation.Paid = false;
        Helper.Username = null;
    }

    protected static string Run(string actions)
    {
        var output = new StringWriter();
        // A nonzero exit code fails the test before any output is examined.
        Assert.Equal(0, Emulator.Run(typeof(App).Assembly, new StringReader(actions), output));
        return output.ToString();
    }
}
