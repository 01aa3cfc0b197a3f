/*
 * Event arguments holding a router output's identity and selected input, copied at construction so
 * later changes to the output do not alter them.
 */
using Dorrorel_Core.Interfaces.Dsp.Controls;

namespace GalmeRix.Basic;

internal class RouterOutputChangeArgs : EventArgs {
    internal RouterOutputChangeArgs(IRouterOutput routerOutput) {
        Name = routerOutput.Name;
        Icon = routerOutput.Icon;
        Room = routerOutput.Room;
        Type = routerOutput.Type;
        Id = routerOutput.Id;
        SelectedInput = routerOutput.SelectedInput;
    }
    public ushort Id { get; }
    public string Icon { get; }
    public string Name { get; }
    public string Room { get; }
    public string Type { get; }
    public short SelectedInput { get; }
}
