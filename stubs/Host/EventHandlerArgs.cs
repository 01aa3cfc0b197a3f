// Stand-in for the room-control host framework, which can't be had here: declarations only.
namespace Dorrorel_Core.Interfaces.Dsp.EventHandlerArgs;

public delegate void EventHandler<in TSender, in TArgs>(TSender sender, TArgs args);

public class GainChangedEventArgs
{
    public ushort Id { get; set; }
    public string Name { get; set; }
    public string Room { get; set; }
    public string Type { get; set; }
    public short Decibels { get; set; }
    public short Percentage { get; set; }
    public string StringLiteral { get; set; }
    public double Value { get; set; }
}

public class ButtonChangedEventArgs
{
    public ushort Id { get; set; }
    public string Name { get; set; }
    public string Room { get; set; }
    public string Type { get; set; }
    public bool IsPressed { get; set; }
    public string IsPressedAsString { get; set; }
}

public class RouterChangedEventArgs
{
    public ushort Id { get; set; }
    public string Name { get; set; }
    public string Room { get; set; }
    public string Type { get; set; }
    public short InputIndex { get; set; }
    public string InputName { get; set; }
    public short OutputIndex { get; set; }
    public string OutputName { get; set; }
}
