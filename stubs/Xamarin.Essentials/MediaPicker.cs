// Stands in for Xamarin.Essentials MediaPicker: the picked photo is the file that SEVENDAYS_PICK_PHOTO (or PickPhotoPath) names.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class MediaPickerOptions
    {
        public string Title { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FileName { get; set; }
        public string FullPath { get; }

        public Task<Stream> OpenReadAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(FullPath));
        }
    }

    public static class MediaPicker
    {
        /// <summary>
        /// The photo the user picks; when null, the environment variable SEVENDAYS_PICK_PHOTO.
        /// Neither set means the user cancels the pick.
        /// </summary>
        public static string PickPhotoPath { get; set; }

        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null)
        {
            string path = PickPhotoPath ?? Environment.GetEnvironmentVariable("SEVENDAYS_PICK_PHOTO");
            if (string.IsNullOrEmpty(path))
            {
                return Task.FromResult<FileResult>(null);
            }
            return Task.FromResult(new FileResult(Path.GetFullPath(path)));
        }
    }
}
