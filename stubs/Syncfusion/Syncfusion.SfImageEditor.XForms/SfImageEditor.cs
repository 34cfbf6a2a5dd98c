// Stand-in for the image editor control: crops, rotates and saves the image headless with SkiaSharp.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    public class ToolbarItem
    {
        public string Text { get; set; }
    }

    public class FooterToolbarItem : ToolbarItem
    {
    }

    public class ToolbarItemSelectedEventArgs : EventArgs
    {
        public ToolbarItem ToolbarItem { get; set; }
    }

    public class ImageSavingEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
        public Stream Stream { get; set; }
    }

    public class ToolbarSettings
    {
        public ObservableCollection<ToolbarItem> ToolbarItems { get; } = new ObservableCollection<ToolbarItem>();

        public event EventHandler<ToolbarItemSelectedEventArgs> ToolbarItemSelected;

        /// <summary>
        /// Stands in for the user's tap on a toolbar item: raises ToolbarItemSelected for an item
        /// that the toolbar shows now.
        /// </summary>
        public void TapItem(ToolbarItem item)
        {
            if (!ToolbarItems.Contains(item))
            {
                throw new InvalidOperationException("The toolbar does not show this item.");
            }
            ToolbarItemSelected?.Invoke(this, new ToolbarItemSelectedEventArgs { ToolbarItem = item });
        }
    }

    public class SfImageEditor : View
    {
        private ImageSource source;
        private Task loading = Task.CompletedTask;
        private SKBitmap bitmap;
        private bool cropping;
        private double cropWidthRatio;
        private double cropHeightRatio;
        private SKRectI cropRect;

        /// <summary>
        /// EnableZooming is only stored and nothing here reads it, whereas the real editor uses it
        /// to turn pinch zooming of the image on or off.
        /// </summary>
        public bool EnableZooming { get; set; } = true;

        public ToolbarSettings ToolbarSettings { get; } = new ToolbarSettings();

        public event EventHandler<ImageSavingEventArgs> ImageSaving;

        public ImageSource Source
        {
            get { return source; }
            set
            {
                source = value;
                cropping = false;
                loading = LoadAsync(value);
            }
        }

        private async Task LoadAsync(ImageSource value)
        {
            SKBitmap loaded = null;
            if (value is StreamImageSource streamSource)
            {
                Stream stream = await streamSource.Stream(CancellationToken.None).ConfigureAwait(false);
                using (MemoryStream memory = new MemoryStream())
                {
                    await stream.CopyToAsync(memory).ConfigureAwait(false);
                    loaded = SKBitmap.Decode(memory.ToArray());
                }
            }
            else if (value != null)
            {
                // Any source other than a stream source throws here, and the fault surfaces from
                // every later edit that waits on the load until Source is set again; the real
                // editor also loads file, resource and URI sources.
                throw new NotSupportedException("Only stream image sources can be edited here.");
            }

            bitmap?.Dispose();
            bitmap = loaded;
        }

        private SKBitmap CurrentBitmap()
        {
            // The image loads in the background after Source is set; every edit waits for it.
            loading.GetAwaiter().GetResult();
            return bitmap;
        }

        public void ToggleCropping(double widthRatio, double heightRatio, bool isEllipse)
        {
            if (isEllipse)
            {
                // An elliptical crop throws here, even when cropping is already on, while the real
                // editor offers an elliptical crop area.
                throw new NotSupportedException("Only rectangular cropping is supported here.");
            }

            if (cropping)
            {
                cropping = false;
                return;
            }

            SKBitmap current = CurrentBitmap();
            if (current == null)
            {
                return;
            }

            cropWidthRatio = widthRatio;
            cropHeightRatio = heightRatio;
            cropRect = CentredRect(current, widthRatio, heightRatio);
            cropping = true;
        }

        private static SKRectI CentredRect(SKBitmap image, double widthRatio, double heightRatio)
        {
            // The largest rectangle of the given ratio that fits, centred in the image.
            int width = image.Width;
            int height = (int)Math.Round(width * heightRatio / widthRatio);
            if (height > image.Height)
            {
                height = image.Height;
                width = (int)Math.Round(height * widthRatio / heightRatio);
            }

            int left = (image.Width - width) / 2;
            int top = (image.Height - height) / 2;
            return new SKRectI(left, top, left + width, top + height);
        }

        public void Crop()
        {
            SKBitmap current = CurrentBitmap();
            if (!cropping || current == null)
            {
                return;
            }

            SKBitmap cropped = new SKBitmap(cropRect.Width, cropRect.Height, current.ColorType, current.AlphaType);
            if (!current.ExtractSubset(cropped, cropRect))
            {
                cropped.Dispose();
                throw new InvalidOperationException("The image could not be cropped.");
            }

            // ExtractSubset shares the pixels, so take a copy before freeing the original.
            SKBitmap copy = cropped.Copy();
            cropped.Dispose();
            current.Dispose();
            bitmap = copy;
            cropping = false;
        }

        public void Rotate()
        {
            SKBitmap current = CurrentBitmap();
            if (current == null)
            {
                return;
            }

            // 90 degrees clockwise: the old top-left corner becomes the new top-right one.
            SKBitmap rotated = new SKBitmap(current.Height, current.Width, current.ColorType, current.AlphaType);
            using (SKCanvas canvas = new SKCanvas(rotated))
            {
                canvas.Translate(current.Height, 0);
                canvas.RotateDegrees(90);
                canvas.DrawBitmap(current, 0, 0);
            }

            current.Dispose();
            bitmap = rotated;
            if (cropping)
            {
                cropRect = CentredRect(bitmap, cropWidthRatio, cropHeightRatio);
            }
        }

        public void Save()
        {
            SKBitmap current = CurrentBitmap();
            if (current == null)
            {
                return;
            }

            MemoryStream stream = new MemoryStream();
            using (SKImage image = SKImage.FromBitmap(current))
            using (SKData data = image.Encode(SKEncodedImageFormat.Png, 100))
            {
                data.SaveTo(stream);
            }

            stream.Position = 0;
            // Whoever handles the event owns the stream; with Cancel left false the control would
            // store the image itself, which has nowhere to go here.
            ImageSaving?.Invoke(this, new ImageSavingEventArgs { Stream = stream });
        }
    }
}
