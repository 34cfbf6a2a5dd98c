namespace SevenDays.Models
{
    /// <summary>
    /// Values of QuoteModel.QuoteType. The quotes list removes an unliked Personal quote but keeps
    /// a General one.
    /// </summary>
    public enum QuoteType
    {
        General = 1,
        Personal = 2
    }
}
