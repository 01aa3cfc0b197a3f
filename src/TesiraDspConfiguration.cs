/*
 * Plain settings classes filled from configuration and passed to the TesiraDspDriver constructor.
 * The top level holds the connection settings, an id offset and one list per control kind. Every
 * control config inherits icon, name, room and type from BaseConfigurationConfig.
 */
namespace GalmeRix;

public class TesiraDspConfiguration
{
    public BaseConfig BaseConfig { get; set; } = new();
    
    public List<ButtonControlConfig> ButtonControlsConfig { get; set; } = new();

    public List<ButtonNameControlConfig> ButtonNameControlsConfig { get; set; } = new();
    
    public List<RouterConfig> RoutersConfig { get; set; } = new();
    
    public List<VolumeMuteControlConfig> VolumeMuteControlsConfig { get; set; } = new();

    /// <summary>
    /// Copied into the static Functions.IdOffset when a driver is constructed.
    /// </summary>
    public ushort IdOffset { get; set; }
}

public class BaseConfig
{
    public string Hostname { get; set; } = "";
    
    public string Name { get; set; } = "";
    
    public string Password { get; set; } = "";
    
    /// <summary>
    /// Defaults to one second.
    /// </summary>
    public TimeSpan PollRate { get; set; } = TimeSpan.FromSeconds(1);
    
    public string UserName { get; set; } = "";

    public ushort Id { get; set; }
}


public class VolumeMuteControlConfig : BaseConfigurationConfig
{
    /// <summary>
    /// Defaults to 1. It is used both when the level block is added and as the index into its Gains
    /// and Mutes.
    /// </summary>
    public ushort LevelChannel { get; set; } = 1;
    
    public string LevelInstanceTag { get; set; } = "";
}


public class ButtonNameControlConfig : BaseConfigurationConfig
{
    public ushort LogicLevelChannel { get; set; } = 1;
    
    public string LogicStateInstanceTag { get; set; } = "";
}


public class ButtonControlConfig : BaseConfigurationConfig
{
    /// <summary>
    /// Used when the logic state block is added and as the index into its States.
    /// </summary>
    public ushort LogicLevelChannel { get; set; } = 1;
    
    public ushort LogicMeterChannel { get; set; } = 1;
    
    public string LogicMeterInstanceTag { get; set; } = "";
    
    public string LogicStateInstanceTag { get; set; } = "";
}

public class RouterConfig : BaseConfigurationConfig
{
    /// <summary>
    /// An input's position plus one is its selector number on the DSP.
    /// </summary>
    public List<RouterInputConfig> Inputs { get; set; } = new();

    /// <summary>
    /// When true, only the first Outputs entry is used and the block is added as a source selector.
    /// </summary>
    public bool IsSourceSelector { get; set; }

    /// <summary>
    /// In router mode, each entry's position plus one is its selector channel.
    /// </summary>
    public List<RouterOutputConfig> Outputs { get; set; } = new();

    public string RouterInstanceTag { get; set; } = "";

    public class RouterInputConfig : BaseConfigurationConfig
    {
    }

    public class RouterOutputConfig : BaseConfigurationConfig
    {
    }
}

public class BaseConfigurationConfig
{
    public string Icon { get; set; } = "";
    public string Name { get; set; } = "";
    /// <summary>
    /// For router inputs and outputs, an empty value means the router's own Room is used.
    /// </summary>
    public string Room { get; set; } = "";
    public string Type { get; set; } = "";
}
