// Stand-in for the room-control host framework, which can't be had here: declarations only.
namespace Dorrorel_Core.Interfaces.Dsp;

using Basic;
using Controls;
using EventHandlerArgs;

public enum DspStatusCodes
{
    Offline,
    Connecting,
    Connected,
    Ready,
    Busy,
    Disconnecting,
    ConnectionError
}

public interface IDspDriver
{
    List<IButtonControl> ButtonControls { get; }
    List<IButtonNameControl> ButtonNameControls { get; }
    List<IGainControl> GainControls { get; }
    List<ILedControl> LedControls { get; }
    List<IListControl> ListControls { get; }
    List<IPhoneControl> PhoneControls { get; }
    List<IRoomCombinerControl> RoomCombinerControls { get; }
    List<IRouterControl> RouterControls { get; }
    List<ISnapshotBankControl> SnapshotBankControls { get; }
    List<IStringControl> StringControls { get; }
    List<IVolumeMuteControl> VolumeMuteControls { get; }
    string HostName { get; }
    bool IsInitialized { get; }
    string Name { get; set; }
    string State { get; }
    DspStatusCodes Status { get; }

    event EventHandler<IDspDriver, string> ErrorReceived;
    event EventHandler<IDspDriver, bool> Initialized;
    event EventHandler<IDspDriver, DspStatusCodes> StatusChanged;

    void Close();
    void Initialize();
}
