// Stand-in for the Tesira driver library, which can't be had here: one attribute of one channel of
// a processor block, reached through the driver's command lines.
namespace Dorrorel_DotNetTesiraDspDriver.Components;

public abstract class Component
{
    private readonly string _attribute;
    private readonly DotNetTesiraDriver _driver;
    private readonly int _index;
    private readonly string _instanceTag;

    protected Component(DotNetTesiraDriver driver, string instanceTag, string attribute, int index)
    {
        _driver = driver;
        _instanceTag = instanceTag;
        _attribute = attribute;
        _index = index;
    }

    /// <summary>
    /// The channel's label as the processor reported it on connecting.
    /// </summary>
    protected string Label { get; private set; } = "";

    protected Task<string> Command(string verb, string attribute, string value = "") =>
        _driver.Send($"{_instanceTag} {verb} {attribute} {_index} {value}".TrimEnd());

    protected Task<string> Run(string verb, string value = "") => Command(verb, _attribute, value);

    protected string Describe(string state) => $"{_instanceTag} {_attribute} {_index} ({Label}): {state}";

    internal abstract void Publish(string value);

    internal virtual async Task Subscribe(string token)
    {
        Label = await Command("get", "label");
        await Run("subscribe", token);
    }
}
