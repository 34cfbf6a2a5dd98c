/*
 * Abstraction that returns the app's version number as a string.
 */
namespace SevenDays
{
    public interface IAppVersionAndBuild
    {
        string GetVersionNumber();
    }
}
