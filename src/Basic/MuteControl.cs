/*
 * Presents a driver Mute block as a button, where IsPressed means muted and PressChanged relays
 * the driver's mute changes. Setting IsPressed or calling ToggleButton sends a request on a
 * background task and caches the reply without raising PressChanged. Events are raised only by
 * driver changes and by new subscriptions. The first subscriber attaches the driver handler, and
 * removing the last one detaches it.
 */
using Dorrorel_Core.Interfaces.Dsp.Basic;
using Dorrorel_Core.Interfaces.Dsp.EventHandlerArgs;
using Dorrorel_Core.Interfaces.Room;
using Dorrorel_DotNetTesiraDspDriver.Components;
using Serilog;

namespace GalmeRix.Basic;

internal class MuteControl : IdControls, IButtonControl {
    private bool _isPressed;
    private string _label;
    private readonly Mute _mute;
    private ILogger _classLogger = Log.Logger.ForContext<MuteControl>();
    private EventHandler<MuteControl, ButtonChangedEventArgs>? _onPressChanged;
    
    /// <summary>
    /// Only stores the Mute block; nothing is read until Initialize runs or someone subscribes.
    /// </summary>
    internal MuteControl(BaseConfigurationConfig buttonControlConfig, Mute mute) : base(buttonControlConfig) {
        ClassLogger.Debug("Constructing Mute Control {Room}-{Name}", buttonControlConfig.Room, buttonControlConfig.Name);
        _mute = mute;
    }

    public ILogger ClassLogger {
        get => _classLogger;
        set => _classLogger = value?.ForContext<MuteControl>();
    }

    public bool IsPressed {
        get => _isPressed;
        // The setter returns immediately; the getter reports the old mute state until SetMute
        // caches the driver's answer.
        set => Task.Run(async () => {
            await SetMute(value);
        });
    }
    

    public event EventHandler<IButtonControl, ButtonChangedEventArgs>? PressChanged {
        add {
            ClassLogger.Debug("New Subscription to Mute: {Room}-{Name}", Room, Name);
            _onPressChanged += value;
            // Only the first subscriber, the sole entry in the list, triggers attaching to the
            // driver's MuteChanged.
            if(_onPressChanged.GetInvocationList().Length == 1) {
                ClassLogger.Debug("Subscribing to Tesira Mute on First Subscription: {Room}-{Name}", Room, Name);
                _mute.MuteChanged += MuteOnMuteChanged;
            }
            // Each subscription reads fresh state and raises the event to all current subscribers,
            // repeating it for earlier ones.
            Task.Run(async () => {
                await GetMute();
                var buttonChangedEventArgs = new ButtonChangedEventArgs {
                    Id = Id, Name = _label, Room = Room, Type = Type, IsPressed = _isPressed, IsPressedAsString = _mute.ToString()
                };
                _onPressChanged?.Invoke(this, buttonChangedEventArgs);
            });
        }
        remove {
            ClassLogger.Debug("Removing Subscription to Mute: {Room}-{Name}", Room, Name);
            _onPressChanged -= value;
            // Once the last handler is removed the delegate is null and the driver event is
            // detached.
            if(_onPressChanged == null) {
                ClassLogger.Debug("Unsubscribing to Tesira Mute on Last Subscription: {Room}-{Name}", Room, Name);
                _mute.MuteChanged -= MuteOnMuteChanged;
            }
        }
    }

    private async Task GetMute() {
        ClassLogger.Debug("Getting Mute for: {Room}-{Name}", Room, Name);
        var mute = await _mute.Get();
        _label = mute.Label;
        _isPressed = mute.IsMuted;
    }

    private void MuteOnMuteChanged(object? sender, MuteChangedEventArgs e) {
        ClassLogger.Debug("Mute Changed on: {Room}-{Name} to: {State}", Room, Name, e.IsMuted ? "Mute" : "UnMuted");
        // Cached fields change before the event is raised so handlers see consistent values.
        _isPressed = e.IsMuted;
        _label = e.Label;
        var buttonChangedEventArgs = new ButtonChangedEventArgs {
            Id = Id, Name = _label, Room = Room, Type = Type, IsPressed = _isPressed, IsPressedAsString = _mute.ToString()
        };
        _onPressChanged?.Invoke(this, buttonChangedEventArgs);
    }

    private async Task SetMute(bool state) {
        ClassLogger.Debug("Setting Mute for: {Room}-{Name} to {State}", Room, Name, state);
        var mute = await _mute.SetMute(state);
        _label = mute.Label;
        _isPressed = mute.IsMuted;
    }

    private async Task ToggleMute() {
        ClassLogger.Debug("Toggling Mute for: {Room}-{Name}", Room, Name);
        // The cached flag follows the driver's reported result of the toggle, not a local
        // inversion.
        var mute = await _mute.Toggle();
        _label = mute.Label;
        _isPressed = mute.IsMuted;
    }

    public void Initialize() {
        ClassLogger.Debug("Getting Initial state for Mute: {Room}-{Name}", Room, Name);
        // Returns before the driver answers; IsPressed keeps its earlier value meanwhile.
        Task.Run(async () => {
            await GetMute();
        });
    }

    public void ToggleButton() {
        ClassLogger.Debug("Toggling Button: {Name}", Name);
        // Runs on a background task, so the caller does not wait for the driver and no
        // PressChanged is raised for the reply.
        Task.Run(async () => {
            await ToggleMute();
        });
    }
}
