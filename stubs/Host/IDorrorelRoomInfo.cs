// Stand-in for the room-control host framework, which can't be had here: declarations only.
namespace Dorrorel_Core.Interfaces.Room;

public interface IDorrorelRoomInfo
{
    ushort Id { get; }
    string Icon { get; set; }
    string Name { get; set; }
    string Room { get; set; }
    string Type { get; set; }
}
