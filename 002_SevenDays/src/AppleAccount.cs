/*
 * Plain data holder for an Apple account's user ID, token, name, email and real-user status;
 * carries no logic.
 */
namespace SevenDays
{
    public class AppleAccount
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Token { get; set; }
        public string RealUserStatus { get; set; }
        public string UserId { get; set; }
    }
}
