using Android.Graphics;
using System;
using System.Linq;

namespace galbevan.mobile3.shared
{
    /// <summary>
    /// Decodes, scales to the exact given size without keeping the aspect ratio, and re-encodes the
    /// image.
    /// </summary>
    public static class ImageResizer
    {
        // Resize a Byte array representing an image
        public static byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            // platform-dependant image resizing
            return ResizeImageAndroid(imageData, width, height);
        }

        // Resize an Android Image
        public static byte[] ResizeImageAndroid(byte[] imageData, float width, float height)
        {
            // Load the bitmap
            using (Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length))
            // Resize the bitmap
            using (Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)width, (int)height, false))
            // Save the resized bitmap to a new Byte array

            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                // PNG is lossless, so the quality value of 100 has no effect; the output is always
                // PNG, whatever the input format.
                resizedImage.Compress(Bitmap.CompressFormat.Png, 100, ms);

                return ms.ToArray();
            }
        }
    }
}
