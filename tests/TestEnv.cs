// Shared set-up of the tests: a fresh engine stand-in, a fresh save folder, the game's static state as it
// is when the program starts, and the content-server stand-in on demand.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

public abstract class GameTest : IDisposable
{
    protected GameTest() { TestEnv.Reset(); }
    public virtual void Dispose() { TestEnv.StopServer(); }
}

public static class TestEnv
{
    static readonly List<KeyValuePair<FieldInfo, object>> statics = Snapshot();
    static Stubs.Content.ContentServer server;

    public static string DataPath { get; private set; }

    // The static fields of the game as they are before any of its code runs.
    static List<KeyValuePair<FieldInfo, object>> Snapshot()
    {
        var list = new List<KeyValuePair<FieldInfo, object>>();
        foreach (Type type in typeof(Game).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition)) {
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsLiteral && !f.IsInitOnly)
                    list.Add(new KeyValuePair<FieldInfo, object>(f, Copy(f.GetValue(null))));
        }
        return list;
    }

    static object Copy(object value)
    {
        if (value is Array) return ((Array)value).Clone();
        if (value is ICollection && value.GetType().IsGenericType) return Activator.CreateInstance(value.GetType(), value);
        return value;
    }

    public static void Reset()
    {
        StopServer();
        EngineHost.Reset();
        foreach (var s in statics) s.Key.SetValue(null, Copy(s.Value));
        Stubs.Store.StoreService.Reset();
        Stubs.Analytics.AnalyticsService.Reset();
        UTNotifications.Manager.Reset();
        DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataPath);
        EngineHost.PersistentDataPath = DataPath;
        Serve(); // no request leaves this machine: what the test puts on the server is all there is
    }

    // A local port no one listens on.
    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    // Starts the content-server stand-in over a fresh folder and points http_proxy at it; gives the folder.
    public static string Serve()
    {
        StopServer();
        int port = FreePort();
        string folder = Path.Combine(DataPath, "www");
        Directory.CreateDirectory(folder);
        server = new Stubs.Content.ContentServer(folder, port);
        server.Start();
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
        return folder;
    }

    // Puts a file on the content server: url like "http://host/path".
    public static string Put(string folder, string url, byte[] data)
    {
        var uri = new Uri(url);
        string path = Path.Combine(folder, uri.Host, uri.AbsolutePath.TrimStart('/'));
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, data);
        return path;
    }

    public static void StopServer()
    {
        if (server != null) server.Stop();
        server = null;
        Environment.SetEnvironmentVariable("http_proxy", null);
    }
}
