/*
 * Derived tests drive the app through Host.Run, one command line at a time. The constructor sends
 * Console.Error to the log and resets Session's static fields. Start or StartConnected must then
 * build the host before Main, Run or Shown is used. Dispose resets Engine, restores the saved
 * error writer and deletes the folder. These are process-wide, so the assembly attribute turns off
 * parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the app as the example host does, on a fresh data folder; the engine's log is kept.
/// </summary>
public abstract class HostTest : IDisposable
{
    /// <summary>
    /// A new, uniquely named folder under the system temp path is created for each test instance.
    /// </summary>
    protected readonly string dataPath = Directory.CreateTempSubdirectory("squats-").FullName;
    protected Host host;
    private readonly StringWriter _output = new StringWriter();
    private readonly StringWriter _log = new StringWriter();
    /// <summary>
    /// Captured before the constructor swaps in _log, so that Dispose can put it back.
    /// </summary>
    private readonly TextWriter _stderr = Console.Error;

    protected HostTest()
    {
        Console.SetError(_log);
        Session.sensValues = new float[5];
        Session.sensWeight = 0;
    }

    protected SquatsScales Main
    {
        get { return host.scene.main; }
    }

    protected string Log
    {
        get { return _log.ToString(); }
    }

    protected void Start()
    {
        host = new Host(dataPath, _output);
    }

    protected bool Run(params string[] lines)
    {
        // Only the last line's result is returned; with no lines it is true.
        bool running = true;
        foreach (string line in lines)
        {
            running = host.Run(line);
        }
        return running;
    }

    // Starts, opens the main screen and connects the scale once its load reads above zero.
    protected void StartConnected()
    {
        Start();
        Run("tap help1-continue", "wait 11", "tap conn", "wait 1", "tap device 0", "wait 1");
    }

    /// <summary>
    /// The values that `show` prints for every object at path.
    /// </summary>
    protected List<string> Shown(string path)
    {
        // Cleared first so that only this show's output is searched. For path "a", the line "a: 5"
        // yields "5", while "a/b: 5" does not match. TrimEnd drops the \r that CRLF endings leave
        // after the split on \n.
        _output.GetStringBuilder().Clear();
        host.Run("show");
        return _output.ToString().Split('\n')
            .Where(line => line.StartsWith(path + ": "))
            .Select(line => line.Substring(path.Length + 2).TrimEnd('\r'))
            .ToList();
    }

    protected string ShownOne(string path)
    {
        // Fails the test unless exactly one line matched.
        return Assert.Single(Shown(path));
    }

    protected T ReadJson<T>(string file)
    {
        return JsonUtility.FromJson<T>(File.ReadAllText(Path.Combine(dataPath, file)));
    }

    protected void WriteFile(string file, string text)
    {
        File.WriteAllText(Path.Combine(dataPath, file), text);
    }

    protected void WriteUser(UserSchema user)
    {
        WriteFile("user.json", JsonUtility.ToJson(user, true));
    }

    protected static long TodayAt(int hour)
    {
        return Util.GetUtcMillisecondsFromLocalTime(DateTime.Today.AddHours(hour));
    }

    public void Dispose()
    {
        Engine.Reset();
        Console.SetError(_stderr);
        Directory.Delete(dataPath, true);
    }
}
