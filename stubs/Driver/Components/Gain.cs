// Stand-in for the Tesira driver library, which can't be had here: a level channel's gain.
namespace Dorrorel_DotNetTesiraDspDriver.Components;

using System.Globalization;

public class GainChangedEventArgs : EventArgs
{
    public string Label { get; init; }
    public short Percentage { get; init; }
    public double Value { get; init; }
}

public class Gain : Component
{
    private double _level;
    private double _maxLevel;
    private double _minLevel;

    internal Gain(DotNetTesiraDriver driver, string instanceTag, int index) : base(driver, instanceTag, "level", index)
    {
    }

    public event EventHandler<GainChangedEventArgs> GainChanged;

    /// <summary>
    /// The level's place between the channel's minimum and maximum, from 0 to 100.
    /// </summary>
    private short Percentage => (short)Math.Round((_level - _minLevel) * 100 / (_maxLevel - _minLevel));

    public async Task<GainChangedEventArgs> Get() => Parse(await Run("get"));

    public async Task<GainChangedEventArgs> SetValue(double value) =>
        Parse(await Run("set", value.ToString(CultureInfo.InvariantCulture)));

    public Task<GainChangedEventArgs> SetPercentage(short percentage) =>
        SetValue(_minLevel + percentage * (_maxLevel - _minLevel) / 100);

    internal override void Publish(string value) => GainChanged?.Invoke(this, Parse(value));

    internal override async Task Subscribe(string token)
    {
        _minLevel = double.Parse(await Command("get", "minLevel"), CultureInfo.InvariantCulture);
        _maxLevel = double.Parse(await Command("get", "maxLevel"), CultureInfo.InvariantCulture);
        await base.Subscribe(token);
    }

    public override string ToString() => Describe($"{_level.ToString(CultureInfo.InvariantCulture)} dB, {Percentage}%");

    private GainChangedEventArgs Parse(string value)
    {
        _level = double.Parse(value, CultureInfo.InvariantCulture);
        return new GainChangedEventArgs { Label = Label, Percentage = Percentage, Value = _level };
    }
}
