// Stand-in for the Tesira driver library, which can't be had here: a logic state channel.
namespace Dorrorel_DotNetTesiraDspDriver.Components;

public class StateChangedEventArgs : EventArgs
{
    public bool IsSet { get; init; }
    public string Label { get; init; }
}

public class State : Component
{
    private bool _isSet;

    internal State(DotNetTesiraDriver driver, string instanceTag, int index) : base(driver, instanceTag, "state", index)
    {
    }

    public event EventHandler<StateChangedEventArgs> StateChanged;

    public async Task<StateChangedEventArgs> Get() => Parse(await Run("get"));

    public async Task<StateChangedEventArgs> SetState(bool state) => Parse(await Run("set", state ? "true" : "false"));

    public async Task<StateChangedEventArgs> Toggle() => Parse(await Run("toggle"));

    internal override void Publish(string value) => StateChanged?.Invoke(this, Parse(value));

    public override string ToString() => Describe(_isSet ? "set" : "not set");

    private StateChangedEventArgs Parse(string value)
    {
        _isSet = bool.Parse(value);
        return new StateChangedEventArgs { IsSet = _isSet, Label = Label };
    }
}
