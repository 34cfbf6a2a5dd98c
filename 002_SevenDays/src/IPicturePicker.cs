/*
 * Abstraction for picking an image as a stream and resizing an image stream.
 */
using System.IO;
using System.Threading.Tasks;

namespace SevenDays
{
    public interface IPicturePicker
    {
        Task<Stream> GetImageStreamAsync();
        Stream ResizeImageStream(Stream stream);
    }
}
