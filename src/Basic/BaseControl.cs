/*
 * Base for controls that keep the IdControls identity built from config and hold the shared Tesira
 * driver.
 */
namespace GalmeRix.Basic;

using Dorrorel_DotNetTesiraDspDriver;

public class BaseControl : IdControls
{
    internal readonly DotNetTesiraDriver TesiraDriver;
    internal BaseControl(BaseConfigurationConfig controlConfig, DotNetTesiraDriver dspDriver) : base(controlConfig)
    {
        TesiraDriver = dspDriver;
    }
}
