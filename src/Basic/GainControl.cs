/*
 * Wraps a driver Gain block as a room gain control. It caches the block's raw value, that value in
 * tenths of a decibel, its percentage and its label, and relays the driver's change events to
 * subscribers of Changed. Setters and the ramp methods send requests to the driver on background
 * tasks. Each reply refreshes the cache without raising Changed, which is raised only by driver
 * change events and by new subscriptions. The first subscriber attaches the driver handler and
 * removing the last one detaches it, while ramps step the percentage on a 500 ms timer until a
 * limit or RampStop.
 */
using Dorrorel_Core.Interfaces.Dsp.Basic;
using Dorrorel_Core.Interfaces.Dsp.EventHandlerArgs;
using Dorrorel_Core.Interfaces.Room;
using Dorrorel_DotNetTesiraDspDriver.Components;
using Serilog;
using GainChangedEventArgs = Dorrorel_Core.Interfaces.Dsp.EventHandlerArgs.GainChangedEventArgs;

namespace GalmeRix.Basic;

public class GainControl : IdControls, IGainControl, IDorrorelRoomInfo {
    private short _decibels;
    private readonly Gain _gain;
    private string _label;
    private ILogger _classLogger = Log.Logger.ForContext<GainControl>();
    private EventHandler<IGainControl, GainChangedEventArgs>? _onGainChanged;
    private short _percentage;
    private System.Threading.Timer? _rampTimer;
    /// <summary>
    /// Ramp is the time a full 0-100 sweep should take. Each 500 ms tick moves 100 / (2 * seconds)
    /// percent, at least 1, so the default 5 s gives 10 percent per tick.
    /// </summary>
    public TimeSpan Ramp { get; set; } = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Raw gain as last reported by the driver; _decibels holds the same reading times ten,
    /// rounded.
    /// </summary>
    private double _value;

    /// <summary>
    /// Only stores the driver block; no state is read until Initialize runs or someone subscribes
    /// to Changed.
    /// </summary>
    internal GainControl(BaseConfigurationConfig baseConfigurationConfig, Gain gain) : base(baseConfigurationConfig) {
        ClassLogger.Debug("Constructing Gain Controls {Room}-{Name}", baseConfigurationConfig.Room, baseConfigurationConfig.Name);
        _gain = gain;
    }

    /// <summary>
    /// Setting a logger tags it with this type's context before storing it.
    /// </summary>
    public ILogger ClassLogger {
        get => _classLogger;
        set => _classLogger = value?.ForContext<GainControl>();
    }

    /// <summary>
    /// The Decibels is one decimal Percentage. IE 35.2 db
    /// </summary>
    public short Decibels {
        get => _decibels;
        // The setter returns at once and sends value / 10 on a background task, so 352 requests
        // 35.2; the getter keeps the old reading until the driver's reply is cached.
        set => Task.Run(async () => {
            await SetGain(value / 10.0);
        });
    }

    public short Percentage {
        get => _percentage;
        // Works like Decibels: the request runs on a background task, and the cached percentage
        // changes only once the driver answers.
        set => Task.Run(async () => {
            await SetPercentage(value);
        });
    }

    public double Value {
        get => _value;
        set => Task.Run(async () => {
            await SetGain(value);
        });
    }

    public event EventHandler<IGainControl, GainChangedEventArgs>? Changed {
        add {
            ClassLogger.Debug("New Subscription to Gain: {Room}-{Name}", Room, Name);
            _onGainChanged += value;
            // The list holds one entry only for the first subscriber, so the driver event is wired
            // once however many subscribers follow.
            if(_onGainChanged.GetInvocationList().Length == 1) {
                ClassLogger.Debug("Subscribing to Tesira Gain on First Subscription: {Room}-{Name}", Room, Name);
                _gain.GainChanged += GainOnGainChanged;
            }
            // Every new subscription reads fresh state and then invokes the whole delegate list,
            // so existing subscribers receive a repeat event as well.
            Task.Run(async () => {
                await GetGain();
                var gainChangedEventArgs = new GainChangedEventArgs {
                    Decibels = _decibels, Value = _value, Name = _label, Percentage = _percentage, Room = Room, Type = Type, StringLiteral = _gain.ToString(), Id = Id
                };
                _onGainChanged?.Invoke(this, gainChangedEventArgs);
            });

        }
        remove {
            ClassLogger.Debug("Removing Subscription to Gain: {Room}-{Name}", Room, Name);
            _onGainChanged -= value;
            // Removing the last handler leaves the delegate null, which is the cue to detach from
            // the driver.
            if(_onGainChanged == null) {
                ClassLogger.Debug("Unsubscribing to Tesira Gain on Last Subscription: {Room}-{Name}", Room, Name);
                _gain.GainChanged -= GainOnGainChanged;
            }
        }
    }

    private void GainOnGainChanged(object? sender, Dorrorel_DotNetTesiraDspDriver.Components.GainChangedEventArgs e) {
        ClassLogger.Debug("Gain Changed on: {Room}-{Name} to {Value}", Room, Name, e.Value);
        // The cache is updated before Changed is raised, so handlers reading the properties see
        // the new values.
        _value = e.Value;
        // Stores the value as tenths of a decibel, so -12.3 becomes -123. Rounding to a whole tenth
        // comes before the cast, and values beyond the short range overflow.
        _decibels = (short)Math.Round(_value * 10);
        _percentage = e.Percentage;
        _label = e.Label;
        var gainControlEventArgs = new GainChangedEventArgs {
            Decibels = _decibels, Value = _value, Name = _label, Percentage = _percentage, Room = Room, Type = Type, StringLiteral = _gain.ToString(), Id = Id
        };
        _onGainChanged?.Invoke(this, gainControlEventArgs);
    }

    private async Task GetGain() {
        ClassLogger.Debug("Getting Gain State for: {Room}-{Name}", Room, Name);
        // Refreshes every cached field from the driver's current reading but raises no event.
        var gain = await _gain.Get();
        _label = gain.Label;
        _decibels = (short)Math.Round(gain.Value * 10);
        _percentage = gain.Percentage;
        _value = gain.Value;
    }

    private async Task SetGain(double value) {
        ClassLogger.Debug("Setting Gain Value for: {Room}-{Name} to: {Value}", Room, Name, value);
        // Caches what the driver returns after the change rather than the requested value; no
        // Changed event is raised here.
        var gain = await _gain.SetValue(value);
        _label = gain.Label;
        _decibels = (short)Math.Round(gain.Value * 10);
        _percentage = gain.Percentage;
        _value = gain.Value;
    }

    private async Task SetPercentage(short value) {
        ClassLogger.Debug("Setting Gain Percentage for: {Room}-{Name} to: {Value}", Room, Name, value);
        // Same caching as SetGain, but the driver is addressed by percentage; Decibels and Value
        // are refreshed from its reply.
        var gain = await _gain.SetPercentage(value);
        _label = gain.Label;
        _decibels = (short)Math.Round(gain.Value * 10);
        _percentage = gain.Percentage;
        _value = gain.Value;
    }

    public void Initialize() {
        ClassLogger.Debug("Getting Initial state for Gain: {Room}-{Name}", Room, Name);
        // Returns before the read completes; until then the properties keep their earlier values.
        Task.Run(async () => {
            await GetGain();
        });
    }

    public void RampDown() {
        ClassLogger.Debug("Ramping Down Gain: {Room}-{Name}", Room, Name);
        // Each call halts the previous ramp's timer before it creates a new one.
        _rampTimer?.Change(Timeout.Infinite, Timeout.Infinite);
        _rampTimer = new System.Threading.Timer(s => {
            // Reads the cached percentage, which moves only after an earlier request's reply or a
            // driver event has arrived.
            var currentGain = Percentage;
            // With the default 5 s ramp the step is 10: from 35 the ticks request 25, 15 and 5,
            // then 0 because 5 lies within one step.
            if(currentGain <= 100.0 / (2.0 * Ramp.TotalSeconds)) {
                currentGain = 0;
            } else {
                // The cast truncates before Math.Max, so a 200 s ramp gives 0.25, truncated to 0
                // and raised to a step of 1.
                currentGain -= Math.Max((short)1, (short)(100.0 / (2.0 * Ramp.TotalSeconds)));
            }
            Task.Run(async () => {
                await SetPercentage(currentGain);
            });
            // Halts this ramp as soon as zero is requested, even though that request is still in
            // flight.
            if(currentGain == 0) _rampTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }, null, TimeSpan.Zero, TimeSpan.FromMilliseconds(500));
    }
    
    public void RampStop() {
        ClassLogger.Debug("Stop Ramping Gain: {Room}-{Name}", Room, Name);
        // Halting the timer this way leaves it undisposed. A null check covers the case where no
        // ramp ever started.
        _rampTimer?.Change(Timeout.Infinite, Timeout.Infinite);
    }

    public void RampUp() {
        ClassLogger.Debug("Ramping Up Gain: {Room}-{Name}", Room, Name);
        _rampTimer?.Change(Timeout.Infinite, Timeout.Infinite);
        _rampTimer = new System.Threading.Timer(s => {
            var currentGain = Percentage;
            // Same step size as RampDown; with the default ramp, 95 becomes 105, which the check
            // below clamps.
            currentGain += Math.Max((short)1, (short)(100.0 / (2.0 * Ramp.TotalSeconds)));

            // Any overshoot ends in a final request of exactly 100, after which the timer is
            // halted and the tick returns.
            if (currentGain >= 100) {
                Task.Run(async () => {
                    await SetPercentage(100);
                });
                _rampTimer.Change(Timeout.Infinite, Timeout.Infinite);
                return;
            }
            Task.Run(async () => {
                await SetPercentage(currentGain);
            });
        }, null, TimeSpan.Zero, TimeSpan.FromMilliseconds(500));
    }

    /// <summary>
    /// Uses the driver block's text form, the same text sent as StringLiteral in each Changed
    /// event.
    /// </summary>
    public override string ToString() => _gain.ToString();
}
