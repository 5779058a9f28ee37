// Entry point of the Player: starts the phone, prints the screen, then reads one command a line
// from standard input until `quit` or the end of the input.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace PlayerHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Phone phone = new Phone(PhoneOptions.Parse(args), Console.Out);
            phone.Start();
            phone.RunRealTime(0.1f);
            Console.Out.Write(phone.Screen());
            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) { lines.Add(line); }
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();
            while (!lines.IsCompleted)
            {
                if (lines.TryTake(out string command, 15))
                {
                    Console.Out.WriteLine("> " + command);
                    if (!phone.Execute(command, true)) { break; }
                    Console.Out.Write(phone.Screen());
                }
                else
                {
                    phone.RunRealTime(0f);
                }
            }
            UnityEngine.EngineLoop.Broadcast("OnApplicationQuit");
            // The engine ends the process on quit, whatever threads the app still runs (the
            // connection's reader waits on its socket).
            Environment.Exit(0);
            return 0;
        }
    }
}
