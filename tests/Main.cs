using System;
using System.Runtime.InteropServices;

public static class TestMain
{
    [DllImport("libc")]
    static extern void _exit(int status);

    /// <summary>
    /// Runs xunit's console runner, then leaves at once: Mono's shutdown can abort a thread-pool
    /// timer of the runner and die on SIGABRT after every test has passed.
    /// </summary>
    public static int Main(string[] args)
    {
        int result = Xunit.Runner.InProc.SystemConsole.ConsoleRunner.Run(args).GetAwaiter().GetResult();
        Console.Out.Flush();
        _exit(result);
        return result;
    }
}
