// The start: the host's part and nothing more. It launches the app's launcher activity as the
// phone would, pairs the recorder stand-ins, and is the touchscreen: commands from standard input,
// the screen as text after each one.
// Settings are not code: ECG_DATA_DIR (data folder, default ./data), the server address in the
// app's preferences, the recorder input in ECG_RECORDER_* (see stubs/Recorder).
using System;
using System.Collections.Concurrent;
using System.Threading;
using Android.App;

namespace Example
{
    public static class Program
    {
        private const string Help = "commands: tap <id>, type <id> <text>, back, screen, menu <item>, dialog <button>, wait <ms>, quit";

        public static void Main(string[] args)
        {
            Console.WriteLine("data folder: " + Host.DataDir);
            RecorderStandIn.Recorder.RegisterWithHost();
            Host.Launch(typeof(ECGSmartTrainer.MainActivity).Assembly);
            Console.Write(Host.Screen());
            Console.WriteLine(Help);

            // Standard input is read on a background thread; the main thread is the UI thread and
            // keeps pumping, so posts from services and workers run between commands.
            BlockingCollection<string> commands = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    commands.Add(line);
                }
                commands.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            while (!commands.IsCompleted)
            {
                Host.Wait(20);
                if (!commands.TryTake(out string line))
                {
                    continue;
                }

                string command = line.Trim();
                string rest = "";
                int space = command.IndexOf(' ');
                if (space > 0)
                {
                    rest = command.Substring(space + 1).Trim();
                    command = command.Substring(0, space);
                }
                if (command == "quit")
                {
                    break;
                }

                try
                {
                    if (!Run(command, rest))
                    {
                        Console.WriteLine(Help);
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("! " + ex.Message);
                }
                Console.Write(Host.Screen());
            }
        }

        private static bool Run(string command, string rest)
        {
            switch (command)
            {
                case "back":
                    Host.Back();
                    return true;
                case "screen":
                    return true;
            }
            if (rest.Length == 0)
            {
                return false;
            }
            switch (command)
            {
                case "tap":
                    Host.Tap(rest);
                    return true;
                case "type":
                    int space = rest.IndexOf(' ');
                    Host.Type(space > 0 ? rest.Substring(0, space) : rest, space > 0 ? rest.Substring(space + 1) : "");
                    return true;
                case "menu":
                    Host.PressMenuItem(rest);
                    return true;
                case "dialog":
                    Host.PressDialogButton(rest);
                    return true;
                case "wait":
                    Host.Wait(int.Parse(rest));
                    return true;
                default:
                    return false;
            }
        }
    }
}
