// Stand-in for the Tesira driver library, which can't be had here: one output of a router or
// source selector and the input it takes, 0 for none.
namespace Dorrorel_DotNetTesiraDspDriver.Components;

public class SelectorChangedEventArgs : EventArgs
{
    public int SelectedInput { get; init; }
}

public class Selector : Component
{
    private readonly ushort _inputs;
    private int _selectedInput;

    internal Selector(DotNetTesiraDriver driver, string instanceTag, int index, ushort inputs) : base(driver, instanceTag, "input", index)
    {
        _inputs = inputs;
    }

    public event EventHandler<SelectorChangedEventArgs> SelectorChanged;

    public async Task<SelectorChangedEventArgs> Get() => Parse(await Run("get"));

    /// <summary>
    /// Fails for an input past the block's last one.
    /// </summary>
    public async Task<SelectorChangedEventArgs> SetInput(short input) => input > _inputs
        ? throw new ArgumentOutOfRangeException(nameof(input))
        : Parse(await Run("set", input.ToString()));

    public Task<SelectorChangedEventArgs> ClearInput() => SetInput(0);

    internal override void Publish(string value) => SelectorChanged?.Invoke(this, Parse(value));

    public override string ToString() => Describe(_selectedInput == 0 ? "no input" : $"input {_selectedInput}");

    private SelectorChangedEventArgs Parse(string value)
    {
        _selectedInput = int.Parse(value);
        return new SelectorChangedEventArgs { SelectedInput = _selectedInput };
    }
}
