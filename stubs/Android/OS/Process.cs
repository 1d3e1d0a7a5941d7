// Stand-in for Mono.Android's Android.OS.Process: this app's process.
namespace Android.OS
{
    public static class Process
    {
        public static int MyPid()
        {
            return System.Environment.ProcessId;
        }

        /// <summary>Kills the process with that id at once. An app may only kill its own process; other ids
        /// are left alone.</summary>
        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
                System.Environment.Exit(0);
        }
    }
}
