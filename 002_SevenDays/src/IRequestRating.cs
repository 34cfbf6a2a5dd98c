/*
 * Abstraction with a single method that requests an app rating.
 */
namespace SevenDays
{
    public interface IRequestRating
    {
        void ReqRating();
    }
}
