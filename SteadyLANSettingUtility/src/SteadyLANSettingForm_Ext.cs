/*
 * Declares void, parameterless delegate types that serve as event handler signatures for form
 * actions.
 */
using System.Windows.Forms;

namespace SteadyLANSettingUtility
{
    /// <summary>
    /// Handlers receive no sender or event data, so a subscriber must query the view's properties
    /// for current state.
    /// </summary>
    internal delegate void StoreSettingButtonClickedEventHandler();
    internal delegate void ReloadSettingButtonClickedEventHandler();
    internal delegate void SteadyLANSettingFormLoadedEventHandler();
    internal delegate void ManualLinkClickedEventHandler();
    internal delegate void PrinterDiscoveryFormShownEventHandler();
    internal delegate void ReloadButtonClickedEventHandler();
    internal delegate void SteadyLANSettingButtonClickedEventHandler();
    internal delegate void SelectedIndexChangedEventHandler();

}
