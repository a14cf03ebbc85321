/*
 * Holds one access token string in a public, snake-case named field.
 */
namespace MiroNex.Common
{
    public class AccessTokenResponse
    {
        public string access_token;
    }
}
