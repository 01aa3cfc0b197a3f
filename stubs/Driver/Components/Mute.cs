// Stand-in for the Tesira driver library, which can't be had here: a level channel's mute.
namespace Dorrorel_DotNetTesiraDspDriver.Components;

public class MuteChangedEventArgs : EventArgs
{
    public bool IsMuted { get; init; }
    public string Label { get; init; }
}

public class Mute : Component
{
    private bool _isMuted;

    internal Mute(DotNetTesiraDriver driver, string instanceTag, int index) : base(driver, instanceTag, "mute", index)
    {
    }

    public event EventHandler<MuteChangedEventArgs> MuteChanged;

    public async Task<MuteChangedEventArgs> Get() => Parse(await Run("get"));

    public async Task<MuteChangedEventArgs> SetMute(bool mute) => Parse(await Run("set", mute ? "true" : "false"));

    public async Task<MuteChangedEventArgs> Toggle() => Parse(await Run("toggle"));

    internal override void Publish(string value) => MuteChanged?.Invoke(this, Parse(value));

    public override string ToString() => Describe(_isMuted ? "muted" : "unmuted");

    private MuteChangedEventArgs Parse(string value)
    {
        _isMuted = bool.Parse(value);
        return new MuteChangedEventArgs { IsMuted = _isMuted, Label = Label };
    }
}
