/*
 * Immutable pair of a user name and a stored password hash; Empty returns a new instance with both
 * strings empty on each read.
 */
namespace MiroNex.Settings
{
    internal class AuthInfo
    {
        public string UserName { get; }
        public string PassHash { get; }

        public static AuthInfo Empty => new AuthInfo(string.Empty, string.Empty);

        public AuthInfo(string userName, string passHash)
        {
            UserName = userName;
            PassHash = passHash;
        }
    }
}
