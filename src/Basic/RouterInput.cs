/*
 * Plain data for one router input; only this assembly can assign Id, and the strings default to
 * empty.
 */
using Dorrorel_Core.Interfaces.Dsp.Controls;
using Dorrorel_Core.Interfaces.Room;

namespace GalmeRix.Basic;

public class RouterInput : IRouterInput, IDorrorelRoomInfo {
    public ushort Id { get; internal set; }
    public string Icon { get; set; } = "";
    public string Name { get; set; } = "";
    public string Room { get; set; } = "";
    public string Type { get; set; } = "";
}
