// Stand-in for the maker's SDK (not served by any registry): only the members MiroNex uses.
namespace BrirarelSdk
{
    public enum ClientType
    {
        Unknown
    }
}
