using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using System;
using System.IO;
using System.Threading.Tasks;

namespace SevenDays.Helpers
{
    public static class ImageHelper
    {
        /// <summary>
        /// Uploads the image to the container and returns the blob name, "<userID><nameSplit><guid>.jpg".
        /// Callers store the bare name and show it as AppConstants.UserPictureUrl + name.
        /// </summary>
        public static async Task<string> SaveImageToAzure(Stream stream, string container, long userID, string nameSplit)
        {
            // Connect to Azure
            var azureConnStr = AppConstants.AzureConnectionStringBlobImages;
            var storage = CloudStorageAccount.Parse(azureConnStr);
            var blobClient = storage.CreateCloudBlobClient();
            var blobContainer = blobClient.GetContainerReference(container);

            // Save File
            string unqBlobName = userID + nameSplit + Guid.NewGuid().ToString();
            unqBlobName += ".jpg";

            CloudBlockBlob blobRef = blobContainer.GetBlockBlobReference(unqBlobName);

            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            await blobRef.UploadFromStreamAsync(stream);

            return unqBlobName;
        }
    }
}
