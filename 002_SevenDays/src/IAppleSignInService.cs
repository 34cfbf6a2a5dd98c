/*
 * Sign in with Apple abstraction covering availability, credential state by user ID, and sign-in
 * returning an AppleAccount, along with the possible credential states.
 */
using System.Threading.Tasks;

namespace SevenDays
{
    public interface IAppleSignInService
    {
        bool IsAvailable { get; }

        Task<AppleSignInCredentialState> GetCredentialStateAsync(string userId);

        Task<AppleAccount> SignInAsync();
    }

    public enum AppleSignInCredentialState
    {
        Authorized,
        Revoked,
        NotFound,
        Unknown,
    }
}
