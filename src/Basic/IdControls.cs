/*
 * Base for the room controls. It copies Name, Room, Type and Icon from the configuration and
 * assigns Id once from Functions.NewId, with no setter afterwards.
 */
using Dorrorel_Core.Interfaces.Room;

namespace GalmeRix.Basic;

public class IdControls : IDorrorelRoomInfo {
    internal IdControls(BaseConfigurationConfig baseConfigurationConfig) {
        Name = baseConfigurationConfig.Name;
        Room = baseConfigurationConfig.Room;
        Type = baseConfigurationConfig.Type;
        Icon = baseConfigurationConfig.Icon;
        Id = Functions.NewId();
    }
    public ushort Id { get; }
    public string Icon { get; set; } = "";
    public string Name { get; set; } = "";
    public string Room { get; set; } = "";
    public string Type { get; set; } = "";
}
