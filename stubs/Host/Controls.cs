// Stand-in for the room-control host framework, which can't be had here: declarations only.
namespace Dorrorel_Core.Interfaces.Dsp.Controls;

using Basic;
using EventHandlerArgs;
using Room;

public interface IVolumeMuteControl : IDorrorelRoomInfo
{
    IGainControl Gain { get; }
    IButtonControl Mute { get; }

    void Initialize();
}

public interface IRouterControl : IDorrorelRoomInfo
{
    List<IRouterInput> Inputs { get; }
    List<IRouterOutput> Outputs { get; }

    event EventHandler<IRouterControl, RouterChangedEventArgs> RouterChanged;

    void Initialize();
    void Route(string input, string output);
    void Route(short input, short output);
}

public interface IRouterInput : IDorrorelRoomInfo
{
}

public interface IRouterOutput : IDorrorelRoomInfo
{
    short SelectedInput { get; set; }
}

public interface IButtonNameControl
{
}

public interface ILedControl
{
}

public interface IListControl
{
    void Initialize();
}

public interface IPhoneControl
{
    void Initialize();
}

public interface IRoomCombinerControl
{
    void Initialize();
}

public interface ISnapshotBankControl
{
    void Initialize();
}

public interface IStringControl
{
    void Initialize();
}
