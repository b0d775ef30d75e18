/*
 * Runs the built program as separate dotnet processes against a StubServer on port 8765 and judges
 * it by two outputs: the stdout lines of every started process, gathered into one list, and the
 * program's log file. Each test instance gets a fresh temp folder, and Dispose kills every started
 * process before deleting that folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

// Runs the program from a copy of its build output in a folder with "-" in its name, with the stub.
public class ProgramTests : IDisposable
{
    private const string Server = "server = 127.0.0.1:8765\n", Valid = Server + "token = demo-token";
    private List<Process> procs = new List<Process>();
    private List<string> output = new List<string>();
    private string dir = Path.Combine(Path.GetTempPath(), "prog-" + Guid.NewGuid());

    public ProgramTests()
    {
        Start("StubServer.dll 8765 users.txt");
        Directory.CreateDirectory(Path.Combine(dir, "log"));
        foreach (string f in Directory.GetFiles(AppContext.BaseDirectory))
        {
            File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
        }
        // No test starts until the server has printed its listening line.
        Wait(() => Printed("listening"));
    }

    public void Dispose()
    {
        procs.ForEach(p => p.Kill());
        Directory.Delete(dir, true);
    }

    private Process Start(string args)
    {
        var p = new Process { StartInfo = new ProcessStartInfo("dotnet", args) { RedirectStandardOutput = true } };
        // Handlers run on reader threads, hence the lock; e.Data arrives null when a stream
        // closes.
        p.OutputDataReceived += (s, e) => { lock (output) output.Add(e.Data); };
        p.Start();
        p.BeginOutputReadLine();
        procs.Add(p);
        return p;
    }

    private Process Run(string config)
    {
        // The program reads config.txt beside its own files, so the config goes into the copied
        // folder.
        File.WriteAllText(Path.Combine(dir, "config.txt"), config);
        return Start(Path.Combine(dir, "Program.dll"));
    }

    private bool Printed(string text)
    {
        lock (output) return output.Exists(l => l?.Contains(text) == true);
    }

    private string Log()
    {
        string f = Path.Combine(dir, "log", "Program.log");
        return File.Exists(f) ? File.ReadAllText(f) : "";
    }

    private static void Wait(Func<bool> done)
    {
        // 100 polls of 100 ms cap the wait at about ten seconds; the final call decides the
        // assert.
        for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
        Assert.True(done());
    }

    [Fact]
    public void InvalidConfigExitsBeforeSignalling()
    {
        // Each config lacks either the token or the server line.
        foreach (string config in new[] { Server, "token = demo-token" })
        {
            var p = Run(config);
            Assert.True(p.WaitForExit(10000));
            Assert.Equal(255, p.ExitCode);
            Assert.Contains("Invalid config value!", Log());
        }
        Assert.False(Printed("START"));
    }

    [Fact]
    public void SecondCopyExits()
    {
        Run(Valid);
        Wait(() => Printed("IPUPDATE"));
        // Started without Run, so the valid config.txt stays in place.
        var second = Start(Path.Combine(dir, "Program.dll"));
        Assert.True(second.WaitForExit(10000));
        Assert.Equal(255, second.ExitCode);
        Assert.Contains("Couldn't start MyServer", Log());
    }

    [Fact]
    public void SignalsEachServerAndStopsOnStopFile()
    {
        string stop = Path.Combine(dir, "stop");
        // Present before launch: the program must delete it at start, then exit once it appears
        // again.
        File.WriteAllText(stop, "");
        // Nothing listens on port 1, so that server takes the connection-error path while the
        // first still answers.
        var p = Run(Server + "server = 127.0.0.1:1\ntoken = demo-token");
        Wait(() => Printed("IPUPDATE, user = alice") && Log().Contains("Connection error! IP = 127.0.0.1:1."));
        Assert.True(Printed("START, user = alice") && Printed("Program 1.0"));
        Assert.Contains("Starting Program 1.0", Log());
        Assert.False(File.Exists(stop));
        File.WriteAllText(stop, "");
        Assert.True(p.WaitForExit(5000));
        Wait(() => Printed("STOP, user = alice"));
        Assert.False(File.Exists(stop));
    }

    [Fact]
    public void LogsLoginAndStaticAnswers()
    {
        var p = Run(Server + "token = nobody");
        Wait(() => Log().Contains("Login error! IP = 127.0.0.1:8765."));
        // Killed and awaited so the next run is not turned away as a second copy.
        p.Kill();
        p.WaitForExit();
        Run(Server + "token = static-token");
        Wait(() => Log().Contains("Static IP association found!"));
    }

    [Fact]
    public void DeletesLogsOlderThanTenDays()
    {
        string rolled = Path.Combine(dir, "log", "Program.log-");
        // A file eleven days back must go and one ten days back must stay, so the cutoff is
        // strictly older than ten days.
        string older = rolled + DateTime.Now.AddDays(-11).ToString("yyyy-MM-dd"), kept = rolled + DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd");
        File.WriteAllText(older, "");
        File.WriteAllText(kept, "");
        Run(Valid);
        Wait(() => Printed("IPUPDATE"));
        Assert.False(File.Exists(older));
        Assert.True(File.Exists(kept));
        Assert.Contains("Starting Program 1.0", Log());
    }
}
