/// <summary>
/// Maps the settings' region choice to Photon cloud region codes and display names. AUTO maps to
/// CloudRegionCode.none and shows as "BEST", and NetworkManager's Reconnect connects AUTO through
/// ConnectUsingSettings without asking for its token. The other five values map to their own cloud
/// codes and readable names, and any value outside the enum falls back to none and "-".
/// </summary>
public class PhotonNetworkServers
{
    public enum Regions
    {
        AUTO,
        USA,
        EUROPE,
        ASIA,
        JAPAN,
        AUSTRALIA
    }

    public static CloudRegionCode GetRegionToken(Regions region)
    {
        switch (region)
        {
            case Regions.AUTO:
                return CloudRegionCode.none;
            case Regions.USA:
                return CloudRegionCode.us;
            case Regions.EUROPE:
                return CloudRegionCode.eu;
            case Regions.ASIA:
                return CloudRegionCode.asia;
            case Regions.JAPAN:
                return CloudRegionCode.jp;
            case Regions.AUSTRALIA:
                return CloudRegionCode.au;
            default:
                return CloudRegionCode.none;
        }
    }

    public static string GetRegionName(Regions region)
    {
        switch (region)
        {
            case Regions.AUTO:
                return "BEST";
            case Regions.USA:
                return "USA";
            case Regions.EUROPE:
                return "Europe";
            case Regions.ASIA:
                return "Asia";
            case Regions.JAPAN:
                return "Japan";
            case Regions.AUSTRALIA:
                return "Australia";
            default:
                return "-";
        }
    }
}
