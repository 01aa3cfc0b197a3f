// Stand-in for the Tesira driver library, which can't be had here.
namespace Dorrorel_DotNetTesiraDspDriver.Global;

public enum StatusCodes
{
    Unknown,
    Offline,
    Connecting,
    Connected,
    Ready,
    Busy,
    Disconnecting,
    ConnectionError
}
