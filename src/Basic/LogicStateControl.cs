/*
 * Presents a driver logic State block as a button, with IsPressed mirroring whether the state is
 * set and PressChanged relaying the driver's state changes. Setting IsPressed or calling
 * ToggleButton sends a request on a background task and caches the reply without raising
 * PressChanged. Events come only from driver changes and new subscriptions. The driver handler is
 * attached by the first subscriber and detached once the last one leaves.
 */
using Dorrorel_Core.Interfaces.Dsp.Basic;
using Dorrorel_Core.Interfaces.Dsp.EventHandlerArgs;
using Dorrorel_Core.Interfaces.Room;
using Dorrorel_DotNetTesiraDspDriver.Components;
using Serilog;

namespace GalmeRix.Basic;

internal class LogicStateControl : IdControls, IButtonControl {
    private bool _isPressed;
    private string _label;
    private readonly State _state;
    private ILogger _classLogger = Log.Logger.ForContext<LogicStateControl>();
    private EventHandler<IButtonControl, ButtonChangedEventArgs>? _onPressChanged;
    
    /// <summary>
    /// Only stores the State block; GetState runs later, from Initialize or from a subscription.
    /// </summary>
    internal LogicStateControl(BaseConfigurationConfig buttonControlConfig, State state) : base(buttonControlConfig) {
        ClassLogger.Debug("Constructing Logic State Control {Room}-{Name}", buttonControlConfig.Room, buttonControlConfig.Name);
        _state = state;
    }

    public ILogger ClassLogger {
        get => _classLogger;
        set => _classLogger = value?.ForContext<LogicStateControl>();
    }

    public bool IsPressed {
        get => _isPressed;
        // Returns at once; IsPressed reads the old value until the reply from SetState is cached.
        set => Task.Run(async () => {
            await SetState(value);
        });
    }

    public event EventHandler<IButtonControl, ButtonChangedEventArgs>? PressChanged {
        add {
            ClassLogger.Debug("New Subscription to Logic State: {Room}-{Name}", Room, Name);
            _onPressChanged += value;
            // A single entry in the list marks the first subscriber, so the driver handler is
            // attached exactly then.
            if(_onPressChanged.GetInvocationList().Length == 1) {
                ClassLogger.Debug("Subscribing to Tesira Logic State on First Subscription: {Room}-{Name}", Room, Name);
                _state.StateChanged += OnStateChanged;
            }
            // Reads current state and then invokes every subscriber, not only the one just added.
            Task.Run(async () => {
                await GetState();
                var buttonChangedEventArgs = new ButtonChangedEventArgs {
                    Id = Id, Name = _label, Room = Room, Type = Type, IsPressed = _isPressed, IsPressedAsString = _state.ToString()
                };
                _onPressChanged?.Invoke(this, buttonChangedEventArgs);
            });
        }
        remove {
            ClassLogger.Debug("Removing Subscription to Logic State: {Room}-{Name}", Room, Name);
            _onPressChanged -= value;
            // A null delegate means the last handler is gone, so the driver event is released.
            if(_onPressChanged == null) {
                ClassLogger.Debug("Unsubscribing to Tesira Logic State on Last Subscription: {Room}-{Name}", Room, Name);
                _state.StateChanged -= OnStateChanged;
            }
        }
    }
    
    private async Task GetState() {
        ClassLogger.Debug("Getting Mute for: {Room}-{Name}", Room, Name);
        var state = await _state.Get();
        _label = state.Label;
        _isPressed = state.IsSet;
    }

    private void OnStateChanged(object? sender, StateChangedEventArgs e) {
        ClassLogger.Debug("Logic State Changed on: {Room}-{Name} to: {State}", Room, Name, e.IsSet ? "Set" : "UnSet");
        // The cache is updated first so handlers reading IsPressed see the new state.
        _isPressed = e.IsSet;
        _label = e.Label;
        var buttonChangedEventArgs = new ButtonChangedEventArgs {
            Id = Id, Name = _label, Room = Room, Type = Type, IsPressed = _isPressed, IsPressedAsString = _state.ToString()
        };
        _onPressChanged?.Invoke(this, buttonChangedEventArgs);
    }

    private async Task SetState(bool state) {
        ClassLogger.Debug("Setting Logic State for: {Room}-{Name} to {State}", Room, Name, state);
        var result = await _state.SetState(state);
        _label = result.Label;
        _isPressed = result.IsSet;
    }

    private async Task ToggleState() {
        // Caches the state the driver reports after toggling instead of flipping the local flag,
        // and raises no event.
        var result = await _state.Toggle();
        _label = result.Label;
        _isPressed = result.IsSet;
    }

    public void Initialize() {
        ClassLogger.Debug("Getting Initial state for Logic State: {Room}-{Name}", Room, Name);
        // Fire-and-forget; IsPressed keeps its previous value until the read completes.
        Task.Run(async () => {
            await GetState();
        });
    }

    public void ToggleButton() {
        ClassLogger.Debug("Toggling Logic State for: {Room}-{Name}", Room, Name);
        Task.Run(async () => {
            await ToggleState();
        });
    }
}
