/*
 * Implements IDspDriver on top of DotNetTesiraDriver. The constructor creates that driver on the
 * given communication object, subscribes to its errors and status changes, and builds the router,
 * volume-mute and button controls, each of which registers its DSP block. Initialize only
 * connects. When the driver later reports Ready, every control list is initialized, IsInitialized
 * is set, Initialized is raised and then StatusChanged. Close disconnects.
 */
using Dorrorel_Core.Interfaces.Communications;
using Dorrorel_Core.Interfaces.Dsp;
using Dorrorel_Core.Interfaces.Dsp.Basic;
using Dorrorel_Core.Interfaces.Dsp.Controls;
using Dorrorel_DotNetTesiraDspDriver;
using Dorrorel_DotNetTesiraDspDriver.Global;
using GalmeRix.Basic;
using GalmeRix.Controls;

using LevelControl = Dorrorel_DotNetTesiraDspDriver.LevelControl;
using LogicStateControl = Dorrorel_DotNetTesiraDspDriver.LogicStateControl;
using RouterControl = GalmeRix.Controls.RouterControl;
using Serilog;



namespace GalmeRix;

public class TesiraDspDriver : IDspDriver
{
	private readonly DotNetTesiraDriver _tesiraDriver;
	private ILogger _classLogger = Log.Logger.ForContext<TesiraDspDriver>();

	public List<IButtonControl> ButtonControls { get; } = new List<IButtonControl>();
	public List<IButtonNameControl> ButtonNameControls { get; } = new List<IButtonNameControl>();
	public List<IGainControl> GainControls { get; } = new List<IGainControl>();
	public List<ILedControl> LedControls { get; } = new List<ILedControl>();
	public List<IListControl> ListControls { get; } = new List<IListControl>();
	public List<IPhoneControl> PhoneControls { get; } = new List<IPhoneControl>();
	public List<IRoomCombinerControl> RoomCombinerControls { get; } = new List<IRoomCombinerControl>();
	public List<IRouterControl> RouterControls { get; } = new List<IRouterControl>();
	public List<ISnapshotBankControl> SnapshotBankControls { get; } = new List<ISnapshotBankControl>();
	public List<IStringControl> StringControls { get; } = new List<IStringControl>();
	public List<IVolumeMuteControl> VolumeMuteControls { get; } = new List<IVolumeMuteControl>();

	/// <summary>
	/// The setter passes the logger to the inner driver and to every router, volume-mute and button
	/// control. It casts each one to the concrete type the constructor creates.
	/// </summary>
	public Serilog.ILogger ClassLogger
	{
		get => _classLogger;
		set
		{
			_classLogger = value?.ForContext<TesiraDspDriver>();
			_tesiraDriver.ClassLogger = value;

			foreach (IRouterControl routerControl in RouterControls)
			{
				((RouterControl)routerControl).ClassLogger = value;
			}
			
			foreach (IVolumeMuteControl volumeMuteControl in VolumeMuteControls)
			{
				((VolumeMuteControl)volumeMuteControl).ClassLogger = value;
			}

			foreach (IButtonControl buttonControl in ButtonControls)
			{
				((Basic.LogicStateControl)buttonControl).ClassLogger = value;
			}
		}
	}

	public string HostName { get; }
	public bool IsInitialized { get; private set; }
	public string Name { get; set; }
	public string State => "";
	public DspStatusCodes Status { get; private set; }

	public event Dorrorel_Core.Interfaces.Dsp.EventHandlerArgs.EventHandler<IDspDriver, string> ErrorReceived;
	public event Dorrorel_Core.Interfaces.Dsp.EventHandlerArgs.EventHandler<IDspDriver, bool> Initialized;
	public event Dorrorel_Core.Interfaces.Dsp.EventHandlerArgs.EventHandler<IDspDriver, DspStatusCodes> StatusChanged;

	/// <summary>
	/// Logs each error the inner driver reports and passes it on unchanged as ErrorReceived.
	/// </summary>
	private void OnCoreErrors(object o, string error)
	{
		ClassLogger.Error("Receive Error {@Error}", error);
		ErrorReceived?.Invoke(this, error);
	}

	/// <summary>
	/// Maps the inner driver's status to DspStatusCodes. Unknown or unmapped values return early,
	/// leaving Status unchanged and raising nothing.
	/// </summary>
	private void OnStatusChangeEvent(object sender, StatusCodes e)
	{
		ClassLogger.Debug("Received Status Change Event {@Status}", e);
		DspStatusCodes newStatus;

		switch (e)
		{
			case StatusCodes.Busy:
				newStatus = DspStatusCodes.Busy;
				break;
			case StatusCodes.Connected:
				newStatus = DspStatusCodes.Connected;
				break;
			case StatusCodes.ConnectionError:
				newStatus = DspStatusCodes.ConnectionError;
				break;
			case StatusCodes.Connecting:
				newStatus = DspStatusCodes.Connecting;
				break;
			case StatusCodes.Disconnecting:
				newStatus = DspStatusCodes.Disconnecting;
				break;
			case StatusCodes.Offline:
				newStatus = DspStatusCodes.Offline;
				break;
			case StatusCodes.Ready:
				newStatus = DspStatusCodes.Ready;
				// Components are initialized before IsInitialized and Initialized, so handlers of
				// Initialized find the controls already set up. This runs again each time Ready is
				// reported.
				RegisterComponents();
				IsInitialized = true;
				Initialized?.Invoke(this, true);
				break;
			case StatusCodes.Unknown:
			default:
				return;
		}

		// Status is stored before StatusChanged is raised, so handlers read the new value.
		Status = newStatus;
		StatusChanged?.Invoke(this, newStatus);
	}

	/// <summary>
	/// Calls Initialize on each control list in a fixed order: volume-mute, snapshot, room
	/// combiner, router, phone, gain, button, string, then list. Empty lists are skipped without
	/// effect.
	/// </summary>
	private void RegisterComponents()
	{
		ClassLogger.Debug("Initializing Volume Mute Controls");
		foreach (IVolumeMuteControl volumeMuteControl in VolumeMuteControls)
		{
			volumeMuteControl.Initialize();
		}
		
		ClassLogger.Debug("Initializing SnapShot Controls");
		foreach (ISnapshotBankControl snapshotBankControl in SnapshotBankControls)
		{
			snapshotBankControl.Initialize();
		}
		
		ClassLogger.Debug("Initializing Room Combiner Controls");
		foreach (IRoomCombinerControl roomCombinerControl in RoomCombinerControls)
		{
			roomCombinerControl.Initialize();
		}
		
		ClassLogger.Debug("Initializing Router Controls");
		foreach (IRouterControl routerControl in RouterControls)
		{
			routerControl.Initialize();
		}
		
		ClassLogger.Debug("Initializing Phone Controls");
		foreach (IPhoneControl phoneControl in PhoneControls)
		{
			phoneControl.Initialize();
		}
		
		ClassLogger.Debug("Initializing Gain Controls");
		foreach (IGainControl gainControl in GainControls)
		{
			gainControl.Initialize();
		}

		ClassLogger.Debug("Initializing Button Controls");
		foreach (IButtonControl buttonControl in ButtonControls)
		{
			buttonControl.Initialize();
		}

		ClassLogger.Debug("Initializing String Controls");
		foreach (IStringControl stringControl in StringControls)
		{
			stringControl.Initialize();
		}

		ClassLogger.Debug("Initializing List Controls");
		foreach (IListControl listControl in ListControls)
		{
			listControl.Initialize();
		}

	}

	public void Close()
	{
		_tesiraDriver.Disconnect();
	}

	/// <summary>
	/// Connection completes asynchronously, and readiness is reported through OnStatusChangeEvent.
	/// </summary>
	public void Initialize()
	{
		ClassLogger.Debug("Connecting To Tesira DSP");
		_tesiraDriver.Connect();
	}


	/// <summary>
	/// Event handlers are attached before the controls are built, and the id offset is set before
	/// any control is created.
	/// </summary>
	public TesiraDspDriver(TesiraDspConfiguration config, IDorrorelCommunication communicationDriver)
	{
		ClassLogger.Debug("Constructing Tesira DSP Driver");
		_tesiraDriver = new DotNetTesiraDriver(communicationDriver);
		_tesiraDriver.ErrorReceived += OnCoreErrors;
		_tesiraDriver.StatusChanged += OnStatusChangeEvent;
		
		// IdOffset is static, so the most recently constructed driver's offset applies to every
		// later NewId call.
		Functions.IdOffset = config.IdOffset;
		Name = config.BaseConfig.Name;
		HostName = config.BaseConfig.Hostname;

		ClassLogger.Debug("Configuring Routers");
		// Each control registers its block with _tesiraDriver as it is constructed, in config
		// order.
		foreach (RouterConfig routerConfig in config.RoutersConfig)
		{
			RouterControls.Add(new RouterControl(routerConfig, _tesiraDriver));
		}
		
		ClassLogger.Debug("Configuring Volume Mute Controls");
		foreach (VolumeMuteControlConfig volumeMuteControlConfig in config.VolumeMuteControlsConfig)
		{
			VolumeMuteControls.Add(new VolumeMuteControl(volumeMuteControlConfig, _tesiraDriver));
		}
		
		foreach (ButtonControlConfig buttonControlConfig in config.ButtonControlsConfig)
		{
			// The logic level channel both selects the channel when the block is added and indexes
			// States to pick the state handed to the button.
			LogicStateControl.LogicState logicState = _tesiraDriver.AddLogicState(buttonControlConfig.LogicStateInstanceTag, buttonControlConfig.LogicLevelChannel);
			ButtonControls.Add(new Basic.LogicStateControl(buttonControlConfig, logicState.States[buttonControlConfig.LogicLevelChannel]));
		}
	}
}
