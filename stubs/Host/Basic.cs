// Stand-in for the room-control host framework, which can't be had here: declarations only.
namespace Dorrorel_Core.Interfaces.Dsp.Basic;

using EventHandlerArgs;
using Room;

public interface IGainControl : IDorrorelRoomInfo
{
    short Decibels { get; set; }
    short Percentage { get; set; }
    TimeSpan Ramp { get; set; }
    double Value { get; set; }

    event EventHandler<IGainControl, GainChangedEventArgs> Changed;

    void Initialize();
    void RampDown();
    void RampStop();
    void RampUp();
}

public interface IButtonControl : IDorrorelRoomInfo
{
    bool IsPressed { get; set; }

    event EventHandler<IButtonControl, ButtonChangedEventArgs> PressChanged;

    void Initialize();
    void ToggleButton();
}
