// The host's part, in its shortest form: loads the configuration, makes the processor stand-in
// holding the instance tags given, hands it to TesiraDspDriver, prints what the driver and its
// controls report, and turns the lines read from standard input into calls on the controls.
namespace GalmeRix.Example;

using System.Globalization;
using System.Text.Json;
using Dorrorel_Core.Interfaces.Dsp;
using Dorrorel_Core.Interfaces.Room;
using Serilog;
using Serilog.Events;
using Stubs;

/// <summary>
/// Main expects the path of the JSON configuration first and the processor's instance tags after
/// it. A configured tag left out of that list is answered by the processor with an error, so the
/// driver reports it through ErrorReceived while the other blocks still reach Ready, as the tests
/// show.
/// </summary>
internal static class Program
{
    private static void Main(string[] args)
    {
        TesiraDspConfiguration config = JsonSerializer.Deserialize<TesiraDspConfiguration>(File.ReadAllText(args[0]));
        TesiraProcessor processor = new(args.Skip(1));
        // With standardErrorFromLevel at Verbose, every log event goes to standard error, so
        // standard output carries only the lines this program prints.
        TesiraDspDriver driver = new(config, processor)
        {
            ClassLogger = new LoggerConfiguration().MinimumLevel.Debug()
                .WriteTo.Console(standardErrorFromLevel: LogEventLevel.Verbose).CreateLogger()
        };

        // Handlers are attached on the first Ready only; without this flag, a second Ready would
        // attach them again and print every change twice.
        bool subscribed = false;
        driver.StatusChanged += (_, status) =>
        {
            Console.WriteLine($"status {status}");
            if (status != DspStatusCodes.Ready || subscribed) return;
            subscribed = true;
            foreach (var volume in driver.VolumeMuteControls)
            {
                volume.Gain.Changed += (_, e) => Print("gain", e);
                volume.Mute.PressChanged += (_, e) => Print("mute", e);
            }

            foreach (var button in driver.ButtonControls)
            {
                button.PressChanged += (_, e) => Print("button", e);
            }

            foreach (var router in driver.RouterControls)
            {
                router.RouterChanged += (_, e) => Print("router", e);
            }
        };
        driver.ErrorReceived += (_, error) => Console.WriteLine($"error {error}");
        driver.Initialized += (_, initialized) => Console.WriteLine($"initialized {initialized}");
        driver.Initialize();

        // The loop ends on "close" or at the end of input, where ReadLine gives null.
        while (Console.ReadLine() is { } line && line != "close")
        {
            try
            {
                // A missing word, a value that does not parse, or a name no control has (First
                // throws) is printed, and the loop goes on.
                Run(driver, processor, line);
            }
            catch (Exception exception)
            {
                Console.WriteLine($"not understood: {line} ({exception.Message})");
            }

            // The controls answer asynchronously: each command gets time to reach the processor and
            // report back before the next one.
            Thread.Sleep(300);
        }

        driver.Close();
    }

    private static void Run(TesiraDspDriver driver, TesiraProcessor processor, string line)
    {
        // Words are split on single spaces, so two spaces in a row give an empty word. For
        // example, "db NAME -205" sets -20.5 dB, since Decibels counts tenths of a decibel.
        string[] words = line.Split(' ');
        switch (words[0])
        {
            case "route":
                Named(driver.RouterControls, words[1]).Route(words[2], words[3]);
                break;
            case "route-index":
                // Routing an input to an output that already takes it clears that output instead.
                Named(driver.RouterControls, words[1]).Route(short.Parse(words[2]), short.Parse(words[3]));
                break;
            case "db":
                Named(driver.VolumeMuteControls, words[1]).Gain.Decibels = short.Parse(words[2]);
                break;
            case "value":
                // The invariant culture makes the decimal point always '.', whatever the machine's
                // locale.
                Named(driver.VolumeMuteControls, words[1]).Gain.Value = double.Parse(words[2], CultureInfo.InvariantCulture);
                break;
            case "percent":
                Named(driver.VolumeMuteControls, words[1]).Gain.Percentage = short.Parse(words[2]);
                break;
            case "ramp-up":
                Named(driver.VolumeMuteControls, words[1]).Gain.RampUp();
                break;
            case "ramp-down":
                Named(driver.VolumeMuteControls, words[1]).Gain.RampDown();
                break;
            case "ramp-stop":
                Named(driver.VolumeMuteControls, words[1]).Gain.RampStop();
                break;
            case "mute":
                Named(driver.VolumeMuteControls, words[1]).Mute.IsPressed = bool.Parse(words[2]);
                break;
            case "toggle-mute":
                Named(driver.VolumeMuteControls, words[1]).Mute.ToggleButton();
                break;
            case "press":
                Named(driver.ButtonControls, words[1]).IsPressed = bool.Parse(words[2]);
                break;
            case "toggle":
                Named(driver.ButtonControls, words[1]).ToggleButton();
                break;
            case "device":
                // The rest of the line goes to the processor as if another controller sent it, for
                // example "device Level1 set level 1 6". Subscribed controls then report the
                // change back through their events.
                Console.WriteLine($"device {processor.Execute(line["device ".Length..])}");
                break;
            default:
                Console.WriteLine($"unknown command: {line}");
                break;
        }
    }

    /// <summary>
    /// Controls are matched by exact Name. The first match wins, and no match throws
    /// InvalidOperationException, which Main prints.
    /// </summary>
    private static T Named<T>(IEnumerable<T> controls, string name) where T : IDorrorelRoomInfo =>
        controls.First(control => control.Name == name);

    /// <summary>
    /// Each public property of the event arguments is printed as Name=value after the kind.
    /// </summary>
    private static void Print(string kind, object args) => Console.WriteLine(
        $"{kind} {string.Join(" ", args.GetType().GetProperties().Select(p => $"{p.Name}={p.GetValue(args)}"))}");
}
