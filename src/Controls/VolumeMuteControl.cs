/*
 * Pairs a gain and a mute taken from one channel of a Tesira level block into a single volume-mute
 * control. The constructor registers the level block with the driver, takes the Gain and Mute
 * objects for the configured channel, and wraps each in its own control. Initialize and the logger
 * setter forward to both wrappers.
 */
using Dorrorel_Core.Interfaces.Dsp.Basic;
using Dorrorel_Core.Interfaces.Dsp.Controls;
using Dorrorel_DotNetTesiraDspDriver;
using GalmeRix.Basic;


using Serilog;
using Gain = Dorrorel_DotNetTesiraDspDriver.Components.Gain;

namespace GalmeRix.Controls;


public class VolumeMuteControl : IdControls, IVolumeMuteControl
{
    private ILogger _classLogger = Log.Logger.ForContext<VolumeMuteControl>();

    public ILogger ClassLogger
    {
        get => _classLogger;
        // Keeps a logger with this class's context and passes the plain logger to the gain and
        // mute wrappers.
        set
        {
            _classLogger = value?.ForContext<VolumeMuteControl>();
            ((GainControl)Gain).ClassLogger = value;
            ((MuteControl)Mute).ClassLogger = value;
        }
    }
    
    /// <summary>
    /// Set only by the constructor, as are Mute below.
    /// </summary>
    public IGainControl Gain { get; private set; }
    public IButtonControl Mute { get; private set; }

    internal VolumeMuteControl(VolumeMuteControlConfig volumeMuteControlConfig, DotNetTesiraDriver tesiraDriver) : base(volumeMuteControlConfig)
    {
        ClassLogger.Debug("Constructing Volume-Mute Control {Room}-{Name}", volumeMuteControlConfig.Room, volumeMuteControlConfig.Name);
        // The configured channel is passed when the block is added and is also used below to index
        // Gains and Mutes, so both use the same number.
        Dorrorel_DotNetTesiraDspDriver.LevelControl.Level level = tesiraDriver.AddLevel(volumeMuteControlConfig.LevelInstanceTag, volumeMuteControlConfig.LevelChannel);

        ushort channel = volumeMuteControlConfig.LevelChannel;
        Gain dorrorelGain = level.Gains[channel];
        Dorrorel_DotNetTesiraDspDriver.Components.Mute dorrorelMute = level.Mutes[channel];

        Gain = new GainControl(volumeMuteControlConfig, dorrorelGain);
        Mute = new MuteControl(volumeMuteControlConfig, dorrorelMute);
    }
    
    /// <summary>
    /// Called by the driver on Ready, and initializes the gain before the mute.
    /// </summary>
    public void Initialize()
    {
        Gain.Initialize();
        Mute.Initialize();
    }
}
