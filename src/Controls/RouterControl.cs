/*
 * Exposes one Tesira router or source selector block as an IRouterControl with named inputs and
 * outputs. The constructor registers the block with the driver, wraps each of its selectors in a
 * RouterOutput, and builds the input list whose 1-based positions are the selector numbers.
 * Subscribing to RouterChanged hooks the outputs' OutputChanged events on the first subscriber and
 * unhooks them after the last one leaves. Each output change is turned into a
 * RouterChangedEventArgs carrying both names and 1-based indices. Route calls go in the other
 * direction and set a selector without waiting for the DSP to answer.
 */
namespace GalmeRix.Controls;

using System.Collections.Generic;
using System.Threading.Tasks;
using Basic;
using Dorrorel_Core.Interfaces.Dsp.Controls;
using Dorrorel_Core.Interfaces.Dsp.EventHandlerArgs;
using Dorrorel_Core.Interfaces.Room;
using Dorrorel_DotNetTesiraDspDriver;
using Serilog;

public class RouterControl : IdControls, IRouterControl
{
    /// <summary>
    /// Backing delegate for RouterChanged, so the add and remove accessors can count subscribers
    /// and hook or unhook the outputs.
    /// </summary>
    private EventHandler<IRouterControl, RouterChangedEventArgs> _onRouterChanged;
    private readonly RouterConfig _routerConfig;
    private ILogger _classLogger = Log.Logger.ForContext<RouterControl>();

    /// <summary>
    /// Order matters: an input's position plus one is the selector value the DSP uses for it, and 0
    /// means no input.
    /// </summary>
    public List<IRouterInput> Inputs { get; } = new();

    public List<IRouterOutput> Outputs { get; } = new();

    public event EventHandler<IRouterControl, RouterChangedEventArgs> RouterChanged
    {
        add
        {
            // Logs each added subscriber, then combines the handler before counting, so a count of
            // 1 means this was the first subscriber.
            ClassLogger.Debug("New Subscription to Selector: {Room}-{Name}", Room, Name);
            _onRouterChanged += value;
            // Only the first subscriber hooks the outputs, so a later subscriber does not attach
            // SelectorChanged a second time and double every event.
            switch (_onRouterChanged.GetInvocationList().Length)
            {
                case 1:
                    // A source selector has only Outputs[0], so only that one is hooked; a router
                    // hooks every output.
                    if (_routerConfig.IsSourceSelector)
                    {
                        ClassLogger.Debug("Subscribing to Tesira Selector on First Subscription: {Room}-{Name}", Room,
                            Name);
                        ((RouterOutput) Outputs[0]).OutputChanged += SelectorChanged;
                    }
                    else
                    {
                        foreach (IRouterOutput output in Outputs)
                        {
                            ClassLogger.Debug("Subscribing to Tesira Selector on First Subscription: {Room}-{Name}", Room,
                                Name);
                            ((RouterOutput) output).OutputChanged += SelectorChanged;
                        }
                    }
                    
                    break;
            }

            // After every add, each output's current selection is read and raised to all
            // subscribers, not just the new one. Each read runs on its own task, so the events can
            // arrive in any order.
            foreach (IRouterOutput output in Outputs)
            {
                Task.Run(async () =>
                {
                    Dorrorel_DotNetTesiraDspDriver.Components.SelectorChangedEventArgs args = await ((RouterOutput) output).GetSelector();
                    // InputName turns the 1-based selection into a list position. Selection 2
                    // gives Inputs[1].Name, and 0 gives "None". OutputIndex is the output's
                    // position plus one.
                    RouterChangedEventArgs eventArgs = new()
                    {
                        Id = Id,
                        Room = Room,
                        Type = Type,
                        Name = Name,
                        OutputName = output.Name,
                        InputName = args.SelectedInput == 0 ? "None" : Inputs[args.SelectedInput - 1].Name,
                        InputIndex = (short) args.SelectedInput,
                        OutputIndex = (short) (Outputs.IndexOf(output) + 1)
                    };
                    _onRouterChanged?.Invoke(this, eventArgs);
                });
            }
        }
        remove
        {
            // Logs the removal before the handler is taken off the delegate.
            ClassLogger.Debug("Removing Subscription to Selector: {Room}-{Name}", Room, Name);
            _onRouterChanged -= value;
            // The outputs stay hooked while any subscriber remains. Only the removal that leaves
            // the delegate null unhooks them.
            if (_onRouterChanged is not null) return;
            // This mirrors the add accessor, which hooks only Outputs[0] for a source selector and
            // every output otherwise.
            if (_routerConfig.IsSourceSelector)
            {
                ClassLogger.Debug("Unsubscribing to Tesira Selector on Last Subscription: {Room}-{Name}", Room, Name);
                ((RouterOutput) Outputs[0]).OutputChanged -= SelectorChanged;
                return;
            }

            foreach (IRouterOutput output in Outputs)
            {
                ClassLogger.Debug("Unsubscribing to Tesira Selector on Last Subscription: {Room}-{Name}", Room, Name);
                ((RouterOutput) output).OutputChanged -= SelectorChanged;
            }
        }
    }

    /// <summary>
    /// Turns one output's change into a RouterChangedEventArgs. The output's index comes from its
    /// position in Outputs, so a sender not found there gets OutputIndex 0, because IndexOf returns
    /// -1.
    /// </summary>
    private void SelectorChanged(object sender, RouterOutputChangeArgs e)
    {
        IRouterOutput output = (IRouterOutput) sender;
        RouterChangedEventArgs args = new()
        {
            Id = Id,
            Room = Room,
            Type = Type,
            Name = Name,
            OutputName = e.Name,
            InputName = e.SelectedInput == 0 ? "None" : Inputs[e.SelectedInput - 1].Name,
            InputIndex = e.SelectedInput,
            OutputIndex = (short) (Outputs.IndexOf(output) + 1)
        };
        // Raised on whatever thread the output raised its own event on.
        _onRouterChanged?.Invoke(this, args);
    }

    /// <summary>
    /// Builds the inputs and outputs from config and registers the block with the driver. Both
    /// Selectors tables are read with indexes starting at 1.
    /// </summary>
    internal RouterControl(RouterConfig routerConfig, DotNetTesiraDriver tesiraDriver) : base(routerConfig)
    {
        ClassLogger.Debug("Constructing Router Control {Room}-{Name}", routerConfig.Room, routerConfig.Name);
        _routerConfig = routerConfig;
        // One counter numbers the inputs and, in router mode, continues into the outputs. For
        // example, 3 inputs and 2 outputs give inputs 1 to 3 and outputs 4 and 5.
        ushort id = 1;
        
        foreach (RouterConfig.RouterInputConfig inputConfig in _routerConfig.Inputs)
        {
            // An empty room on an input or output falls back to the router's own room.
            string inputRoom = inputConfig.Room == "" ? _routerConfig.Room : inputConfig.Room;
            
            Inputs.Add(new RouterInput
            {
                Id = id++,
                Icon = inputConfig.Icon,
                Name = inputConfig.Name,
                Type = inputConfig.Type,
                Room = inputRoom
            });
        }

        if (routerConfig.IsSourceSelector)
        {
            // Logs that only the first output entry will be used.
            ClassLogger.Debug("Router Is Source Selector. Configuring only one Output");
            // A source selector is registered with the input count only, and just Outputs[0] of
            // the config is read. This means the list must hold at least one entry.
            SourceSelectorControl.SourceSelector sourceSelector = tesiraDriver.AddSourceSelector(_routerConfig.RouterInstanceTag, (ushort) routerConfig.Inputs.Count);
            string outputRoom = _routerConfig.Outputs[0].Room == "" ? _routerConfig.Room : _routerConfig.Outputs[0].Room;
            // The source selector has one selector, taken from index 1. Its output is given Id 1
            // no matter how many inputs were numbered.
            Outputs.Add(new RouterOutput(sourceSelector.Selectors[1])
            {
                Icon = _routerConfig.Outputs[0].Icon,
                Id = 1,
                Name = _routerConfig.Outputs[0].Name,
                Type = _routerConfig.Outputs[0].Type,
                Room = outputRoom
            });
        }
        else
        {
            // A router is registered with both counts, and each configured output maps to the
            // selector with the same 1-based number.
            Dorrorel_DotNetTesiraDspDriver.RouterControl.Router router = tesiraDriver.AddRouter(_routerConfig.RouterInstanceTag, (ushort) routerConfig.Inputs.Count, (ushort) routerConfig.Outputs.Count);
            // Starts at 1 so the first configured output maps to Selectors[1].
            int routerChannel = 1;
            foreach (RouterConfig.RouterOutputConfig outputConfig in _routerConfig.Outputs)
            {
                string outputRoom = outputConfig.Room == "" ? _routerConfig.Room : outputConfig.Room;
                Outputs.Add(new RouterOutput(router.Selectors[routerChannel])
                {
                    Icon = outputConfig.Icon,
                    Id = id++,
                    Name = outputConfig.Name,
                    Type = outputConfig.Type,
                    Room = outputRoom
                });
                routerChannel++;
            }
        }
    }

    /// <summary>
    /// The setter adds this class's context and passes the resulting logger down to every output.
    /// </summary>
    public ILogger ClassLogger
    {
        get => _classLogger;
        set
        {
            _classLogger = value?.ForContext<RouterControl>();
            foreach (IRouterOutput output in Outputs)
            {
                ((RouterOutput) output).ClassLogger = _classLogger;
            }
        }
    }

    /// <summary>
    /// Forwards to each output. The driver calls this when the DSP reports Ready.
    /// </summary>
    public void Initialize()
    {
        foreach (IRouterOutput output in Outputs)
        {
            ((RouterOutput)output).Initialize();
        }
    }

    /// <summary>
    /// Maps names to 1-based numbers by list position and calls the numeric overload. If "Laptop"
    /// is the first input, it becomes input 1.
    /// </summary>
    public void Route(string input, string output)
    {
        ClassLogger.Debug("Routing {Room}-{Name} to Input: {Input} Output: {Output}", Room, Name, input, output);
        int outputIndex = Outputs.FindIndex(o => o.Name == output);
        int inputIndex = Inputs.FindIndex(i => i.Name == input);
        
        // An unknown input or output name does nothing.
        if (outputIndex < 0 || inputIndex < 0) return;
        
        Route((short) (inputIndex + 1), (short) (outputIndex + 1));
    }

    /// <summary>
    /// Both numbers are 1-based, and input 0 selects no input.
    /// </summary>
    public void Route(short input, short output)
    {
        ClassLogger.Debug("Routing {Room}-{Name} to Input: {Input} Output: {Output}", Room, Name, input, output);
        
        // Output 0 or below, or a negative input, is ignored.
        if (output < 1 || input < 0) return;
        // A source selector has a single output, so the output number is not checked and
        // Outputs[0] is always set.
        if (_routerConfig.IsSourceSelector)
        {
            Task.Run(async () =>
            {
                await ((RouterOutput)Outputs[0]).SetSelector(input);
            });
            return;
        }
        
        
        // An output number past the end of the list is ignored. This prevents an out-of-range
        // index on Outputs.
        if (output - 1 >= Outputs.Count)
        {
            return;
        }
        
        // The selector is set on a background task, so Route returns before the DSP confirms. The
        // change is reported later through OutputChanged.
        Task.Run(async () =>
        {
            await ((RouterOutput)Outputs[output - 1]).SetSelector(input);
        });
    }
}
