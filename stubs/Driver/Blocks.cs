// Stand-in for the Tesira driver library, which can't be had here: the blocks that hand out the
// components of one instance tag, numbered from 1.
namespace Dorrorel_DotNetTesiraDspDriver;

using Components;

public static class LevelControl
{
    public class Level
    {
        internal Level(DotNetTesiraDriver driver, string instanceTag, ushort channels)
        {
            Gains = driver.Channels(channels, index => new Gain(driver, instanceTag, index));
            Mutes = driver.Channels(channels, index => new Mute(driver, instanceTag, index));
        }

        public Gain[] Gains { get; }
        public Mute[] Mutes { get; }
    }
}

public static class LogicStateControl
{
    public class LogicState
    {
        internal LogicState(DotNetTesiraDriver driver, string instanceTag, ushort channels)
        {
            States = driver.Channels(channels, index => new State(driver, instanceTag, index));
        }

        public State[] States { get; }
    }
}

public static class RouterControl
{
    public class Router
    {
        internal Router(DotNetTesiraDriver driver, string instanceTag, ushort inputs, ushort outputs)
        {
            Selectors = driver.Channels(outputs, index => new Selector(driver, instanceTag, index, inputs));
        }

        public Selector[] Selectors { get; }
    }
}

public static class SourceSelectorControl
{
    /// <summary>
    /// A source selector has one output, Selectors[1].
    /// </summary>
    public class SourceSelector : RouterControl.Router
    {
        internal SourceSelector(DotNetTesiraDriver driver, string instanceTag, ushort inputs) : base(driver, instanceTag, inputs, 1)
        {
        }
    }
}
