// Stand-in for the room-control host framework, which can't be had here: declarations only.
namespace Dorrorel_Core.Interfaces.Communications;

/// <summary>
/// The link to a device that the host hands a driver: whole lines out, whole lines in.
/// </summary>
public interface IDorrorelCommunication
{
    event EventHandler<string> DataReceived;

    bool Connect();

    void Disconnect();

    void Send(string data);
}
