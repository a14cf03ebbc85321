/*
 * Contract for checking a user name and password and storing new ones.
 */
namespace MiroNex.Settings
{
    public interface IAuthProvider
    {
        bool IsUserExists(string userName, string pass, string debugInfo);
        void SaveAuthInfo(string userName, string pass);
    }
}
