/*
 * Lets the user pick a Photon region through toggles. Initialize checks the toggle for the saved
 * region and falls back to auto for any other value. ChangeRegion compares the chosen toggle with
 * the region currently connected. If they differ, it saves the choice, swaps the dialog for a
 * processing dialog and reconnects; otherwise it only closes the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUISelectRegionDialogController: MonoBehaviour
{
    public Toggle usToggle;
    public Toggle euToggle;
    public Toggle jpToggle;
    public Toggle asiaToggle;
    public Toggle auToggle;
    public Toggle autoToggle;

    public void Initialize()
    {
        switch (Settings.Instance.SettingsData.RegionServer) {
            case PhotonNetworkServers.Regions.AUTO:
                autoToggle.isOn = true;
                break;
            case PhotonNetworkServers.Regions.USA:
                usToggle.isOn = true;
                break;
            case PhotonNetworkServers.Regions.EUROPE:
                euToggle.isOn = true;
                break;
            case PhotonNetworkServers.Regions.ASIA:
                asiaToggle.isOn = true;
                break;
            case PhotonNetworkServers.Regions.JAPAN:
                jpToggle.isOn = true;
                break;
            case PhotonNetworkServers.Regions.AUSTRALIA:
                auToggle.isOn = true;
                break;
            default:
                autoToggle.isOn = true;
                break;
        }
    }

    public void ChangeRegion()
    {
        // Each toggle is tested against NetworkManager's connected region, not against the saved
        // setting.
        if ((usToggle.isOn && NetworkManager.Current.ConnectedToRegion != PhotonNetworkServers.Regions.USA) ||
            (euToggle.isOn && NetworkManager.Current.ConnectedToRegion != PhotonNetworkServers.Regions.EUROPE) ||
            (jpToggle.isOn && NetworkManager.Current.ConnectedToRegion != PhotonNetworkServers.Regions.JAPAN) ||
            (asiaToggle.isOn && NetworkManager.Current.ConnectedToRegion != PhotonNetworkServers.Regions.ASIA) ||
            (auToggle.isOn && NetworkManager.Current.ConnectedToRegion != PhotonNetworkServers.Regions.AUSTRALIA) ||
            (autoToggle.isOn && NetworkManager.Current.ConnectedToRegion != PhotonNetworkServers.Regions.AUTO))
        {
            // Toggles are tested in the order US, Europe, Japan, Asia, Australia, auto, and the
            // first one that is on sets the region.
            if (usToggle.isOn)
            {
                Settings.Instance.SettingsData.RegionServer = PhotonNetworkServers.Regions.USA;
            }
            else if (euToggle.isOn)
            {
                Settings.Instance.SettingsData.RegionServer = PhotonNetworkServers.Regions.EUROPE;
            }
            else if (jpToggle.isOn)
            {
                Settings.Instance.SettingsData.RegionServer = PhotonNetworkServers.Regions.JAPAN;
            }
            else if (asiaToggle.isOn)
            {
                Settings.Instance.SettingsData.RegionServer = PhotonNetworkServers.Regions.ASIA;
            }
            else if (auToggle.isOn)
            {
                Settings.Instance.SettingsData.RegionServer = PhotonNetworkServers.Regions.AUSTRALIA;
            }
            else if(autoToggle.isOn)
            {
                Settings.Instance.SettingsData.RegionServer = PhotonNetworkServers.Regions.AUTO;
            }

            // The new region is saved before reconnecting.
            Settings.Instance.SaveSettings();
            GuiGameController.Instance.ShowSelectRegionDialog(false);
            // The processing dialog gets a callback that opens the play menu, and the reconnect
            // callback below hides that dialog with the false argument.
            GuiGameController.ShowProcessingDialog("Connecting to server, please wait...",delegate() {
                MenuNavigationController.Instance.NavigateToPlayMenu();
            });
            NetworkManager.Current.ReconnectToPhoton(delegate() {
                GuiGameController.HideProcessingDialog(false);
            });
        }
        else
            GuiGameController.Instance.ShowSelectRegionDialog(false);
    }
}
