// Stand-in for the Tesira processor, a device that can't be had here. It holds the values of the
// blocks named by the instance tags it is made with, answers the driver's command lines and sends a
// change message to each subscription; Execute runs a line as another controller on the processor
// would, such as its front panel.
namespace Stubs;

using System.Globalization;
using Dorrorel_Core.Interfaces.Communications;
using Serilog;

public class TesiraProcessor : IDorrorelCommunication
{
    private readonly ILogger _classLogger = Log.Logger.ForContext<TesiraProcessor>();
    private readonly HashSet<string> _instanceTags;
    private readonly object _lock = new();
    private readonly Dictionary<string, List<string>> _subscriptions = new();
    private readonly Dictionary<string, string> _values = new();

    public TesiraProcessor(IEnumerable<string> instanceTags)
    {
        _instanceTags = new HashSet<string>(instanceTags);
    }

    public event EventHandler<string> DataReceived;

    public bool Connect() => true;

    /// <summary>
    /// Closing the link ends its subscriptions.
    /// </summary>
    public void Disconnect()
    {
        lock (_lock)
        {
            _subscriptions.Clear();
        }
    }

    public void Send(string data)
    {
        lock (_lock)
        {
            DataReceived?.Invoke(this, Execute(data));
        }
    }

    /// <summary>
    /// Runs one command line, TAG VERB ATTRIBUTE INDEX [VALUE], and returns its reply.
    /// </summary>
    public string Execute(string line)
    {
        lock (_lock)
        {
            _classLogger.Debug("Running {Line}", line);
            string[] parts = line.Split(' ', 5);
            if (parts.Length < 4 || !_instanceTags.Contains(parts[0]) || !int.TryParse(parts[3], out int index))
            {
                return $"-ERR address not found: {parts[0]}";
            }

            string key = $"{parts[0]} {parts[2]} {index}";
            string value = _values.GetValueOrDefault(key) ?? Default(parts[0], parts[2], index);
            if (value is null)
            {
                return $"-ERR unknown attribute: {parts[2]}";
            }

            string argument = parts.Length == 5 ? parts[4] : "";
            string changed;
            switch (parts[1])
            {
                case "get":
                    return $"+OK \"value\":{value}";
                case "subscribe":
                    _subscriptions.TryAdd(key, new List<string>());
                    _subscriptions[key].Add(argument);
                    return "+OK";
                case "set":
                    changed = Parse(parts[2], argument);
                    break;
                case "toggle" when value is "true" or "false":
                    changed = value == "true" ? "false" : "true";
                    break;
                default:
                    return $"-ERR unknown command: {parts[1]}";
            }

            if (changed is null)
            {
                return $"-ERR invalid value: {argument}";
            }

            if (changed != value)
            {
                _values[key] = changed;
                foreach (string token in _subscriptions.GetValueOrDefault(key, new List<string>()))
                {
                    DataReceived?.Invoke(this, $"! \"publishToken\":\"{token}\" \"value\":{changed}");
                }
            }

            return $"+OK \"value\":{changed}";
        }
    }

    /// <summary>
    /// What an attribute reads before it is set; null for an attribute the processor lacks.
    /// </summary>
    private static string Default(string instanceTag, string attribute, int index) => attribute switch
    {
        "level" => "0",
        "minLevel" => "-100",
        "maxLevel" => "12",
        "mute" or "state" => "false",
        "input" => "0",
        "label" => $"{instanceTag} {index}",
        _ => null
    };

    private static string Parse(string attribute, string value) => attribute switch
    {
        "label" => value,
        "mute" or "state" => bool.TryParse(value, out bool on) ? on ? "true" : "false" : null,
        "input" => ushort.TryParse(value, out ushort input) ? input.ToString() : null,
        _ => double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double level)
            ? level.ToString(CultureInfo.InvariantCulture)
            : null
    };
}
