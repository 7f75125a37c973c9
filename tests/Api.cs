/*
 * Two test helpers that run as real processes and sockets. Api finds the repository root by
 * walking up from the test binaries to the folder holding Backend.sln. It starts the notification
 * API from its last build and waits until its port accepts connections. Dispose kills the whole
 * process tree. Proxy listens on a free loopback port and serves each connection on its own task.
 * It reads the request head byte by byte, answers 407 unless the exact Basic credential header is
 * there, and otherwise forwards the head to the target and copies the reply back. The
 * assembly-wide attribute turns off parallel runs, so tests sharing the database, stubs and static
 * state run one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TALTETRA.Tests;

/// <summary>
/// The notification API, started as the README starts it, for the tests of one class.
/// </summary>
public sealed class Api : IDisposable
{
    public const string Url = "http://127.0.0.1:5081/";
    private readonly Process _process;

    public Api()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Backend.sln")))
        {
            root = Path.GetDirectoryName(root)!;
        }
        // --no-build runs whatever was last built, so the solution must be built before the tests
        // start.
        _process = Process.Start(new ProcessStartInfo("dotnet", $"run --no-build --project TALTETRA.API.Notification --urls {Url}") { WorkingDirectory = root })!;
        // Up to 150 connection attempts, 200 ms apart, give the API about 30 seconds to start.
        // After the last try the constructor returns anyway, and a test then fails on its first
        // call.
        for (var i = 0; i < 150; i++)
        {
            try
            {
                using var socket = new TcpClient("127.0.0.1", new Uri(Url).Port);
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(200);
            }
        }
    }

    public void Dispose() => _process.Kill(true);
}

/// <summary>
/// An HTTP proxy on 127.0.0.1 that answers 407 until a request carries its Basic credentials, then
/// forwards that request; one request a connection.
/// </summary>
public sealed class Proxy : IDisposable
{
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    private readonly string _expected;
    public int Forwarded;

    public Proxy(string username, string password)
    {
        // The whole header line, including its CRLF, is matched as one string. Any other spelling
        // or casing of the header counts as missing.
        _expected = "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(username + ":" + password)) + "\r\n";
        _listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                var client = await _listener.AcceptTcpClientAsync();
                // Each connection gets its own task, so one slow exchange never holds up the
                // accept loop.
                _ = Task.Run(() => Serve(client));
            }
        });
    }

    public Uri Url => new($"http://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}/");

    private void Serve(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            var head = "";
            // Only the head is read, up to the blank line. No body is read, so a request is
            // forwarded whole only when it has none, as with the GET calls here.
            while (!head.EndsWith("\r\n\r\n"))
            {
                head += (char)stream.ReadByte();
            }
            if (!head.Contains(_expected))
            {
                stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"proxy\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
                return;
            }
            Interlocked.Increment(ref Forwarded);
            var target = new Uri(head.Split(' ')[1]);
            using var server = new TcpClient(target.Host, target.Port);
            // The credential line is swapped for "Connection: close". The server then ends the
            // connection after its reply, which lets CopyTo finish.
            server.GetStream().Write(Encoding.ASCII.GetBytes(head.Replace(_expected, "Connection: close\r\n")));
            server.GetStream().CopyTo(stream);
        }
    }

    public void Dispose() => _listener.Stop();
}
