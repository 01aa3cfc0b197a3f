// Stand-in for the Tesira driver library, which can't be had here: a small working replacement that
// turns each call into a text command line for the processor and parses its replies and change
// messages.
namespace Dorrorel_DotNetTesiraDspDriver;

using Components;
using Dorrorel_Core.Interfaces.Communications;
using Global;
using Serilog;

public class DotNetTesiraDriver
{
    private readonly List<Component> _components = new();
    private readonly SemaphoreSlim _inFlight = new(1, 1);
    private readonly IDorrorelCommunication _link;
    private ILogger _classLogger = Log.Logger.ForContext<DotNetTesiraDriver>();
    private TaskCompletionSource<string> _reply;

    public DotNetTesiraDriver(IDorrorelCommunication link)
    {
        _link = link;
        _link.DataReceived += OnDataReceived;
    }

    public ILogger ClassLogger
    {
        get => _classLogger;
        set => _classLogger = value?.ForContext<DotNetTesiraDriver>();
    }

    public event EventHandler<string> ErrorReceived;
    public event EventHandler<StatusCodes> StatusChanged;

    public LevelControl.Level AddLevel(string instanceTag, ushort channels) => new(this, instanceTag, channels);

    public LogicStateControl.LogicState AddLogicState(string instanceTag, ushort channels) => new(this, instanceTag, channels);

    public RouterControl.Router AddRouter(string instanceTag, ushort inputs, ushort outputs) => new(this, instanceTag, inputs, outputs);

    public SourceSelectorControl.SourceSelector AddSourceSelector(string instanceTag, ushort inputs) => new(this, instanceTag, inputs);

    /// <summary>
    /// Opens the link, then subscribes every component added so far; a component the processor
    /// refuses is reported through ErrorReceived and the rest still reach Ready.
    /// </summary>
    public async Task Connect()
    {
        SetStatus(StatusCodes.Connecting);
        if (!_link.Connect())
        {
            SetStatus(StatusCodes.ConnectionError);
            return;
        }

        SetStatus(StatusCodes.Connected);
        for (int token = 0; token < _components.Count; token++)
        {
            try
            {
                await _components[token].Subscribe(token.ToString());
            }
            catch (InvalidOperationException)
            {
            }
        }

        SetStatus(StatusCodes.Ready);
    }

    public void Disconnect()
    {
        SetStatus(StatusCodes.Disconnecting);
        _link.Disconnect();
        SetStatus(StatusCodes.Offline);
    }

    /// <summary>
    /// Channels are numbered from 1, so index 0 of the array stays empty.
    /// </summary>
    internal T[] Channels<T>(int count, Func<int, T> make) where T : Component
    {
        T[] channels = new T[count + 1];
        for (int index = 1; index <= count; index++)
        {
            _components.Add(channels[index] = make(index));
        }

        return channels;
    }

    /// <summary>
    /// Sends one command and waits for its reply, one command in flight at a time. Returns the
    /// reply's value; an -ERR reply is raised through ErrorReceived and fails the call.
    /// </summary>
    internal async Task<string> Send(string command)
    {
        await _inFlight.WaitAsync();
        try
        {
            _reply = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            ClassLogger.Debug("Sending {Command}", command);
            _link.Send(command);
            string reply = await _reply.Task;
            if (reply.StartsWith("-ERR"))
            {
                ErrorReceived?.Invoke(this, reply);
                throw new InvalidOperationException(reply);
            }

            return ValueOf(reply);
        }
        finally
        {
            _inFlight.Release();
        }
    }

    /// <summary>
    /// A line starting with ! is a change message for the component whose token it names; any
    /// other line answers the command in flight.
    /// </summary>
    private void OnDataReceived(object sender, string line)
    {
        ClassLogger.Debug("Received {Line}", line);
        if (!line.StartsWith('!'))
        {
            _reply?.TrySetResult(line);
            return;
        }

        string[] parts = line.Split('"');
        if (parts.Length > 3 && int.TryParse(parts[3], out int token) && token < _components.Count)
        {
            _components[token].Publish(ValueOf(line));
        }
    }

    private static string ValueOf(string line)
    {
        int value = line.IndexOf("\"value\":", StringComparison.Ordinal);
        return value < 0 ? "" : line[(value + 8)..];
    }

    private void SetStatus(StatusCodes status)
    {
        ClassLogger.Debug("Status {Status}", status);
        StatusChanged?.Invoke(this, status);
    }
}
