/*
 * Result of one API call: success flag, HTTP status and raw body.
 */
namespace SevenDays.Models
{
    public class APIResponseModel
    {
        public bool Success { get; set; }
        public int StatusCode { get; set; }
        public string Json { get; set; }
    }
}
