// The start: the host's part and nothing more. It launches the app's launcher activity as the
// phone would, pairs the recorder stand-ins, and is the touchscreen: commands from standard input,
// the screen as text after each one.
// Settings are not code: ECG_DATA_DIR (data folder, default ./data), the server address in the
// app's preferences, the recorder input in ECG_RECORDER_* (see stubs/Recorder).
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Locations;
using SkiaSharp;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Printed once at start and again whenever Run returns false; quit never reaches Run,
        /// because Main leaves the loop before calling it.
        /// </summary>
        private const string Help = "commands: tap <id>, hold <id>, type <id> <text>, back, screen, menu <item>, dialog <button>, wait <ms>, "
            + "notification <key>, push <k=v;k=v>, token <t>, location <lat> <lon> <accuracy> <speed>, alarm, network on|off, "
            + "locale <culture>, deny <permission>, storage <bytes>, qr <text>, png <file>, quit";

        /// <summary>
        /// The data folder is printed, the recorder registered and the app launched before any
        /// input is read, so the first screen and the command list appear even when standard input
        /// is empty.
        /// </summary>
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
            // At end of input ReadLine gives null, and CompleteAdding then lets IsCompleted turn
            // true once every queued line has been taken, so a piped script runs to its last line
            // and then Main returns.
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    commands.Add(line);
                }
                commands.CompleteAdding();
            });
            // A background thread does not keep the process alive, so quit ends the program even
            // while ReadLine is still blocked waiting for a line.
            reader.IsBackground = true;
            reader.Start();

            while (!commands.IsCompleted)
            {
                // Each turn first waits 20 ms through the host, so posted UI work runs even when
                // no command has arrived; TryTake does not block, so an empty queue just loops
                // back to waiting.
                Host.Wait(20);
                if (!commands.TryTake(out string line))
                {
                    continue;
                }

                // The line is split at its first space after trimming: "type name hello world"
                // gives command "type" and rest "name hello world", and a line with no space
                // leaves rest empty.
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

                // A throwing command, such as "wait abc", prints its message after "!" and the
                // screen is still shown; an unknown command prints Help and skips the screen.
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

        /// <summary>
        /// Returns false for an unknown command or for one that needs an argument but got none;
        /// back, screen and alarm take none and are handled first. "screen" does nothing itself,
        /// because Main prints the screen after every command that returns true.
        /// </summary>
        private static bool Run(string command, string rest)
        {
            switch (command)
            {
                case "back":
                    Host.Back();
                    return true;
                case "screen":
                    return true;
                case "alarm":
                    Host.FireAlarms();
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
                    // "type field" types an empty string into field, and "type field a b" types "a
                    // b", keeping the inner space.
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
                    // int.Parse uses the current culture and throws on a non-number, which Main
                    // reports.
                    Host.Wait(int.Parse(rest));
                    return true;
                case "hold":
                    Host.Hold(rest);
                    return true;
                case "notification":
                    Host.TapNotification(rest);
                    return true;
                case "push":
                    // "a=1;b=x=y;c" gives a = "1", b = "x=y" and c = "": pairs split at ';', then
                    // only at the first '='; keys are trimmed, values are not, and a repeated key
                    // makes ToDictionary throw.
                    Host.DeliverPushMessage(rest.Split(';').Select(p => p.Split('=', 2)).ToDictionary(p => p[0].Trim(), p => p.Length > 1 ? p[1] : ""));
                    return true;
                case "token":
                    Host.DeliverNewToken(rest);
                    return true;
                case "location":
                    // The invariant culture keeps "52.5" readable after a locale command; fewer
                    // than four numbers make fix[3] throw before anything is delivered.
                    double[] fix = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                    Host.DeliverLocation(new Location("gps") { Latitude = fix[0], Longitude = fix[1], Accuracy = (float)fix[2], Speed = (float)fix[3] });
                    return true;
                case "network":
                    // Any argument other than exactly "on" turns the network off.
                    Host.SetNetworkConnected(rest == "on");
                    return true;
                case "locale":
                    // The system's language changes, and the system says so.
                    CultureInfo.CurrentUICulture = new CultureInfo(rest);
                    // Only the UI culture is replaced; CurrentCulture, which int.Parse and
                    // long.Parse use, stays as it was.
                    Host.AppContext.SendBroadcast(new Intent("android.intent.action.LOCALE_CHANGED"));
                    return true;
                case "deny":
                    Host.RefusedPermissions.Add(rest);
                    return true;
                case "storage":
                    // The value is stored as given, negatives included; a non-number throws from
                    // long.Parse.
                    Host.FreeStorageBytes = long.Parse(rest);
                    return true;
                case "qr":
                    // The camera sees the text as a QR code.
                    BitMatrix code = new QRCodeWriter().encode(rest, BarcodeFormat.QR_CODE, 300, 300);
                    using (SKBitmap frame = new SKBitmap(code.Width, code.Height))
                    {
                        for (int y = 0; y < code.Height; y++)
                        {
                            for (int x = 0; x < code.Width; x++)
                            {
                                frame.SetPixel(x, y, code[x, y] ? SKColors.Black : SKColors.White);
                            }
                        }
                        // The bitmap is disposed as soon as DeliverCameraFrame returns.
                        Host.DeliverCameraFrame(frame);
                    }
                    return true;
                case "png":
                    Host.ScreenToPng(rest);
                    return true;
                default:
                    return false;
            }
        }
    }
}
