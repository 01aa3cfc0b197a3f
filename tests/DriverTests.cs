namespace GalmeRix.Tests;

using System.Collections.Concurrent;
using System.Text.Json;
using Dorrorel_Core.Interfaces.Dsp;
using Dorrorel_Core.Interfaces.Dsp.Basic;
using Dorrorel_Core.Interfaces.Dsp.EventHandlerArgs;
using GalmeRix.Basic;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Stubs;
using Xunit;

/// <summary>
/// Runs the example's configuration through TesiraDspDriver against the processor stand-in. One
/// class, so the tests run one at a time: control ids come from a static counter.
/// </summary>
public class DriverTests
{
    /// <summary>
    /// Driver() gives the processor these tags when called without any, so every configured block
    /// answers.
    /// </summary>
    private static readonly string[] AllTags = { "Level1", "Logic1", "Matrix1", "Selector1" };

    private readonly ConcurrentQueue<string> _errors = new();
    private readonly ConcurrentQueue<DspStatusCodes> _statuses = new();
    /// <summary>
    /// Driver() sets this, so it must be called before a test presets or reads values through
    /// Execute.
    /// </summary>
    private TesiraProcessor _processor;

    /// <summary>
    /// Each call reads the file afresh, so a test that changes the configuration, such as its
    /// IdOffset, leaves the others untouched.
    /// </summary>
    private static TesiraDspConfiguration Config() =>
        JsonSerializer.Deserialize<TesiraDspConfiguration>(File.ReadAllText("tesira.json"));

    /// <summary>
    /// SpinUntil gives false when the five seconds run out, and the assertion then fails with
    /// "timed out".
    /// </summary>
    private static void WaitFor(Func<bool> condition) =>
        Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(5)), "timed out");

    private TesiraDspDriver Driver(params string[] tags)
    {
        _processor = new TesiraProcessor(tags.Length == 0 ? AllTags : tags);
        TesiraDspDriver driver = new(Config(), _processor);
        driver.StatusChanged += (_, status) => _statuses.Enqueue(status);
        driver.ErrorReceived += (_, error) => _errors.Enqueue(error);
        return driver;
    }

    /// <summary>
    /// Runs each preset on the processor, then initializes the driver and waits for Ready.
    /// </summary>
    private TesiraDspDriver Ready(params string[] presets)
    {
        // Presets run before Initialize, so the driver reads them when it connects.
        TesiraDspDriver driver = Driver();
        foreach (string preset in presets)
        {
            _processor.Execute(preset);
        }

        driver.Initialize();
        WaitFor(() => driver.Status == DspStatusCodes.Ready);
        return driver;
    }

    [Fact]
    public void InitializeConnectsReadsEveryControlAndCloseGoesOffline()
    {
        TesiraDspDriver driver = Driver();
        _processor.Execute("Level1 set level 1 -10");
        _processor.Execute("Matrix1 set input 2 3");
        bool initialized = false;
        driver.Initialized += (_, value) => initialized = value;

        driver.Initialize();

        WaitFor(() => driver.Status == DspStatusCodes.Ready);
        // The three statuses come in this order, and nothing is reported before Connecting.
        Assert.Equal(new[] { DspStatusCodes.Connecting, DspStatusCodes.Connected, DspStatusCodes.Ready }, _statuses);
        Assert.True(initialized);
        Assert.True(driver.IsInitialized);
        // The processor's -10 dB reads as -100 because Decibels counts tenths. Outputs is
        // zero-based, so Outputs[1] is output 2, which the preset set to input 3.
        WaitFor(() => driver.VolumeMuteControls[0].Gain.Decibels == -100);
        WaitFor(() => driver.RouterControls[0].Outputs[1].SelectedInput == 3);

        driver.Close();

        // The first three statuses were checked above; Close adds exactly these two.
        Assert.Equal(new[] { DspStatusCodes.Disconnecting, DspStatusCodes.Offline }, _statuses.Skip(3));
        Assert.Equal(DspStatusCodes.Offline, driver.Status);
    }

    [Fact]
    public void ATagTheProcessorLacksRaisesErrorReceivedAndTheRestReachReady()
    {
        // Logic1 is left off, so the processor answers its commands with "-ERR address not found:
        // Logic1".
        TesiraDspDriver driver = Driver("Level1", "Matrix1", "Selector1");
        driver.Initialize();

        WaitFor(() => _errors.Any(error => error.StartsWith("-ERR") && error.Contains("Logic1")));
        Assert.Equal(DspStatusCodes.Ready, driver.Status);
    }

    [Fact]
    public void VolumeSetsDecibelsValueAndPercentageAndReportsEveryChange()
    {
        TesiraDspDriver driver = Ready();
        var lobby = driver.VolumeMuteControls[0].Gain;
        ConcurrentQueue<GainChangedEventArgs> changes = new();
        lobby.Changed += (_, e) => changes.Enqueue(e);
        // The level starts at 0 dB. On the -100 to 12 range, that is (0 + 100) * 100 / 112 = 89.3,
        // rounded to 89%.
        WaitFor(() => changes.Any(e => e.Decibels == 0 && e.Percentage == 89));

        lobby.Decibels = -205;
        // -205 tenths is -20.5 dB. That gives (79.5 * 100 / 112) = 70.98, rounded to 71%.
        WaitFor(() => changes.Any(e => e.Decibels == -205 && e.Percentage == 71 && e.Value == -20.5));
        Assert.Equal("+OK \"value\":-20.5", _processor.Execute("Level1 get level 1"));

        lobby.Value = -30;
        WaitFor(() => lobby.Decibels == -300);
        lobby.Percentage = 50;
        // Half of the 112 dB range above -100 is -100 + 56 = -44.
        WaitFor(() => lobby.Value == -44);

        // A change made on the processor reaches the control through its subscription: 6 dB reads
        // as 60 tenths.
        _processor.Execute("Level1 set level 1 6");
        WaitFor(() => changes.Any(e => e.Decibels == 60));

        // The second channel's gain writes only level 2; level 1 keeps its 6.
        driver.VolumeMuteControls[1].Gain.Decibels = -100;
        WaitFor(() => _processor.Execute("Level1 get level 2") == "+OK \"value\":-10");
        Assert.Equal("+OK \"value\":6", _processor.Execute("Level1 get level 1"));
    }

    [Fact]
    public void RampsStepEachHalfSecondAndStopAtFullAndAtZero()
    {
        var gain = (GainControl)Ready("Level1 set level 1 -100").VolumeMuteControls[0].Gain;
        ConcurrentQueue<short> percentages = new();
        gain.Changed += (_, e) => percentages.Enqueue(e.Percentage);
        // The first entry is the starting level the control reports, here 0%, so the ramp steps
        // are counted after it.
        WaitFor(() => percentages.Count == 1);
        // 100 / (2 x 0.8 s) is a step of 62: up 0, 62, 100; down 100, 38, 0.
        gain.Ramp = TimeSpan.FromSeconds(0.8);

        gain.RampUp();
        WaitFor(() => gain.Percentage == 100);
        gain.RampDown();
        WaitFor(() => gain.Percentage == 0);

        // Going up, 62 + 62 = 124 is held at 100. Going down, 38 - 62 is held at 0. So each ramp
        // stops at its end.
        Assert.Equal(new short[] { 0, 62, 100, 38, 0 }, percentages);
        // 0% lands on the processor's minimum level, -100.
        Assert.Equal("+OK \"value\":-100", _processor.Execute("Level1 get level 1"));
    }

    [Fact]
    public void RampStopAndANewRampHaltTheRunningRamp()
    {
        // -44 dB is 50% of the -100 to 12 range, as traced above.
        var gain = Ready("Level1 set level 1 -44").VolumeMuteControls[0].Gain;
        WaitFor(() => gain.Percentage == 50);

        gain.RampUp();
        // Reaching at least 60 shows that a step has gone up before the stop.
        WaitFor(() => gain.Percentage >= 60);
        gain.RampStop();
        // A set already under way lands first; then over two ticks, as a tick can come late on a
        // busy machine.
        Thread.Sleep(200);
        short stopped = gain.Percentage;
        Thread.Sleep(1200);

        // No step lands after the stop.
        Assert.Equal(stopped, gain.Percentage);

        gain.RampDown();
        WaitFor(() => gain.Percentage < stopped);
        // RampUp is called while the down ramp runs. If the down ramp kept going, the level would
        // not stay at 100 during the sleep that follows.
        gain.RampUp();
        WaitFor(() => gain.Percentage == 100);
        Thread.Sleep(1200);
        Assert.Equal(100, gain.Percentage);
    }

    /// <summary>
    /// The mute of Level1 channel 2.
    /// </summary>
    [Fact]
    public void MuteSetsTogglesAndFollowsTheProcessor() =>
        PressSetsTogglesAndFollowsTheProcessor(Ready().VolumeMuteControls[1].Mute, "Level1 {0} mute 2");

    /// <summary>
    /// The first button control is Logic1 state 1.
    /// </summary>
    [Fact]
    public void ButtonSetsTogglesAndFollowsTheProcessor() =>
        PressSetsTogglesAndFollowsTheProcessor(Ready().ButtonControls[0], "Logic1 {0} state 1");

    /// <summary>
    /// The address is a processor command line with {0} standing for the verb.
    /// </summary>
    private void PressSetsTogglesAndFollowsTheProcessor(IButtonControl button, string address)
    {
        ConcurrentQueue<bool> presses = new();
        button.PressChanged += (_, e) => presses.Enqueue(e.IsPressed);
        // The first entry is the starting state the control reports.
        WaitFor(() => presses.Count == 1);

        button.IsPressed = true;
        WaitFor(() => button.IsPressed);
        Assert.Equal("+OK \"value\":true", _processor.Execute(string.Format(address, "get")));
        button.ToggleButton();
        WaitFor(() => !button.IsPressed);
        _processor.Execute(string.Format(address, "set") + " true");

        WaitFor(() => presses.Count == 4);
        // The four entries are the starting false, the set to true, the toggle back to false, and
        // the processor's own set to true.
        Assert.Equal(new[] { false, true, false, true }, presses);
    }

    [Fact]
    public void RouterRoutesByNameAndIndexClearsOnRepeatAndIgnoresWhatIsOutOfRange()
    {
        var matrix = Ready().RouterControls[0];
        // Unsubscribed, the repeat still clears the route.
        matrix.Route(2, 2);
        // Outputs[1] is output 2.
        WaitFor(() => matrix.Outputs[1].SelectedInput == 2);
        matrix.Route(2, 2);
        WaitFor(() => _processor.Execute("Matrix1 get input 2") == "+OK \"value\":0");
        ConcurrentQueue<RouterChangedEventArgs> changes = new();
        matrix.RouterChanged += (_, e) => changes.Enqueue(e);
        WaitFor(() => changes.Count == 2);

        // The names resolve to input 2 and output 2 of the matrix.
        matrix.Route("Mic2", "RoomB");
        WaitFor(() => changes.Any(e => e is { InputName: "Mic2", InputIndex: 2, OutputName: "RoomB", OutputIndex: 2 }));
        Assert.Equal("+OK \"value\":2", _processor.Execute("Matrix1 get input 2"));
        matrix.Route(2, 2);
        // Repeating the same route clears the output, which is reported as input "None" at index
        // 0.
        WaitFor(() => changes.Last() is { InputName: "None", InputIndex: 0, OutputName: "RoomB" });

        // A route set on the processor is reported with both names resolved: input 3 is Laptop and
        // output 1 is RoomA.
        _processor.Execute("Matrix1 set input 1 3");
        WaitFor(() => changes.Last() is { InputName: "Laptop", InputIndex: 3, OutputName: "RoomA", OutputIndex: 1 });
        // These six calls name an unknown input, an unknown output, output 0, a negative input,
        // output 3 past the matrix's two outputs, and input 4 past its three inputs. Each must
        // change nothing and raise no error.
        matrix.Route("Nope", "RoomA");
        matrix.Route("Mic1", "Nope");
        matrix.Route(1, 0);
        matrix.Route(-1, 1);
        matrix.Route(1, 3);
        matrix.Route(4, 2);
        // A valid route marks the end of the batch. The sleep after waiting for it gives any stray
        // effect of the calls above time to show.
        matrix.Route(1, 2);
        WaitFor(() => changes.Last() is { InputName: "Mic1", OutputName: "RoomB" });
        Thread.Sleep(100);

        // Output 1 keeps Laptop from the processor's set, and output 2 has Mic1.
        Assert.Equal(3, matrix.Outputs[0].SelectedInput);
        Assert.Equal(1, matrix.Outputs[1].SelectedInput);
        Assert.Empty(_errors);
    }

    [Fact]
    public void SourceSelectorSetsItsOneOutputWhateverOutputIsGiven()
    {
        var source = Ready().RouterControls[1];
        ConcurrentQueue<RouterChangedEventArgs> changes = new();
        source.RouterChanged += (_, e) => changes.Enqueue(e);

        // Output 5 is ignored, and the selector's one output, Zone at index 1, takes input 2.
        source.Route(2, 5);

        WaitFor(() => changes.Any(e => e is { InputName: "Player", InputIndex: 2, OutputName: "Zone", OutputIndex: 1 }));
        Assert.Equal("+OK \"value\":2", _processor.Execute("Selector1 get input 1"));
    }

    [Fact]
    public void IdsAreShiftedByIdOffsetAndRouterPartsAreNumberedPerRouterInheritingItsRoom()
    {
        TesiraDspConfiguration config = Config();
        config.IdOffset = 50000;
        TesiraDspDriver driver = new(config, new TesiraProcessor(AllTags));

        var matrix = driver.RouterControls[0];
        var lobby = driver.VolumeMuteControls[0];
        // The counter is static and keeps running across tests, so only the range of the first id
        // is fixed.
        Assert.InRange(matrix.Id, 50001, 59999);
        // Ids are handed out one after another: the matrix, the source selector, the volume
        // control, then its gain and its mute.
        Assert.Equal(new[] { matrix.Id + 1, matrix.Id + 2, matrix.Id + 3, matrix.Id + 4 },
            new int[] { driver.RouterControls[1].Id, lobby.Id, lobby.Gain.Id, lobby.Mute.Id });
        // Router parts are numbered per router, from 1, without the offset: the matrix's three
        // inputs are 1 to 3 and its two outputs are 4 and 5.
        Assert.Equal(new ushort[] { 1, 2, 3, 4, 5 }, matrix.Inputs.Select(i => i.Id).Concat(matrix.Outputs.Select(o => o.Id)));
        Assert.Equal(new ushort[] { 1, 2, 1 }, driver.RouterControls[1].Inputs.Select(i => i.Id).Append(driver.RouterControls[1].Outputs[0].Id));
        // Every part reports Hall except the first output, which reports Lobby.
        Assert.Equal(new[] { "Hall", "Hall", "Hall", "Lobby", "Hall" },
            matrix.Inputs.Select(i => i.Room).Concat(matrix.Outputs.Select(o => o.Room)));
    }

    [Fact]
    public void ALoggerSetOnTheDriverReachesTheDriverLibraryAndTheControls()
    {
        TesiraDspDriver driver = Driver();
        Sink sink = new();
        // The logger is set before Initialize, so it covers the whole connection.
        driver.ClassLogger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Sink(sink).CreateLogger();

        driver.Initialize();

        // Serilog renders a string property with quotes, so each expected source is looked up with
        // quotes around it.
        foreach (string source in new[] { "GalmeRix.TesiraDspDriver", "Dorrorel_DotNetTesiraDspDriver.DotNetTesiraDriver",
                     "GalmeRix.Basic.GainControl", "GalmeRix.Basic.MuteControl", "GalmeRix.Basic.LogicStateControl", "GalmeRix.Basic.RouterOutput" })
        {
            WaitFor(() => sink.Sources.Contains($"\"{source}\""));
        }
    }

    /// <summary>
    /// Collects the rendered SourceContext of every event logged through the driver.
    /// </summary>
    private class Sink : ILogEventSink
    {
        public ConcurrentQueue<string> Sources { get; } = new();

        public void Emit(LogEvent logEvent) => Sources.Enqueue(logEvent.Properties["SourceContext"].ToString());
    }
}
