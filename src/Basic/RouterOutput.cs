/*
 * Presents a DSP selector as a room router output and keeps a cached SelectedInput in step with
 * it. Initialize and GetSelector read the device state, SetSelector writes it, and device-side
 * changes arrive through the selector's SelectorChanged event, which is re-raised as
 * OutputChanged.
 */
using System.Threading.Tasks;
using Dorrorel_Core.Interfaces.Dsp.Controls;
using Dorrorel_Core.Interfaces.Room;
using Dorrorel_DotNetTesiraDspDriver.Components;
using Serilog;

namespace GalmeRix.Basic;

public class RouterOutput : IRouterOutput, IDorrorelRoomInfo
{
    private readonly Selector _selector;

    internal RouterOutput(Selector selector)
    {
        _selector = selector;
    }

    private ILogger _classLogger = Log.Logger.ForContext<RouterOutput>();

    public ILogger ClassLogger
    {
        get => _classLogger;
        set => _classLogger = value?.ForContext<RouterOutput>();
    }

    public ushort Id { get; internal set; }

    public string Icon { get; set; } = "";

    public string Name { get; set; } = "";

    public string Room { get; set; } = "";

    public string Type { get; set; } = "";

    public short SelectedInput { get; set; }

    internal async Task<SelectorChangedEventArgs> GetSelector()
    {
        ClassLogger.Debug("Getting Selector State for {Room}-{Name}", Room, Name);
        var response = await _selector.Get();

        SelectedInput = (short)response.SelectedInput;

        return response;
    }

    internal void Initialize()
    {
        ClassLogger.Debug("Getting Initial state for Selector: {Room}-{Name}", Room, Name);
        // Returns at once, and SelectedInput keeps its earlier value until the background read
        // completes.
        _ = Task.Run(GetSelector);
    }

    private event System.EventHandler<RouterOutputChangeArgs> OnOutputChanged;

    internal event System.EventHandler<RouterOutputChangeArgs> OutputChanged
    {
        add
        {
            // The device event is hooked only when a handler attaches to OutputChanged, and
            // unhooked on each removal.
            _selector.SelectorChanged += SelectorOnSelectorChanged;
            OnOutputChanged += value;
        }
        remove
        {
            OnOutputChanged -= value;
            _selector.SelectorChanged -= SelectorOnSelectorChanged;
        }
    }

    private void SelectorOnSelectorChanged(object? sender, SelectorChangedEventArgs e)
    {
        ClassLogger.Debug("Selector Changed On: {Room}-{Name} to Input: {Input}", Room, Name, e.SelectedInput);

        SelectedInput = (short)e.SelectedInput;

        // The args carry this output, so handlers read the new SelectedInput from the sender's
        // state.
        var args = new RouterOutputChangeArgs(this);

        OnOutputChanged?.Invoke(this, args);
    }
    
    internal async Task<short> SetSelector(short value)
    {
        // Choosing the input that is already selected toggles it off. For example, with
        // SelectedInput 3, SetSelector(3) clears the input and returns 0, while SetSelector(5)
        // selects 5 and returns 5.
        if (SelectedInput == value)
        {
            await _selector.ClearInput();
            SelectedInput = 0;
            return 0;
        }
        else
        {
            // SelectedInput is set here too, as SelectorOnSelectorChanged only runs while
            // OutputChanged has a subscriber.
            await _selector.SetInput(value);
            SelectedInput = value;
            return value;
        }
    }
}
