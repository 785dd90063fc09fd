/*
 * Turns images into JPEG byte arrays, from raw bytes or from a file decoded with subsampling. Each
 * image is scaled so that its longer side matches the requested width or height, and the aspect
 * ratio is kept. GetBytes returns a file's bytes unchanged. ProcessedBitmap separately rotates a
 * bitmap upright from its EXIF orientation tag. The class is registered as the Xamarin.Forms
 * dependency for IImageResize.
 */
using System;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Media;
using System.IO;
using DranoZo.Helper;

[assembly: Xamarin.Forms.Dependency(typeof(DranoZo.Droid.ImageResizer))]
namespace DranoZo.Droid
{
    public class ImageResizer : IImageResize
    {
        #region Public Methods

        public Task<byte[]> GetBytes(string filepath)
        {
            try
            {
                byte[] imageData = File.ReadAllBytes(filepath);

                return Task.FromResult(imageData);
            }
            catch (System.Exception exception)
            {
            }

            return null;
        }

        public Task<byte[]> ResizeImage(byte[] imageData, float width, float height, int quality)
        {
            // Load the bitmap 
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            int width1 = originalImage.Width;
            float height1 = originalImage.Height;

            // Scale comes from the longer side. 4000×3000 with width 800 gives 800/4000 = 0.2, so
            // 800×600. 3000×4000 with height 600 gives 0.15, so 450×600. A square source uses
            // height.
            float scaleFactor = 0;
            if (width1 > height1)
            {
                scaleFactor = width / width1;
            }
            else
            {
                scaleFactor = height / height1;
            }

            float height2 = height1 * scaleFactor;
            float width2 = width1 * scaleFactor;

            // The int casts truncate fractional sizes, and filtering is off.
            Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)width2, (int)height2, false);

            using (MemoryStream ms = new MemoryStream())
            {
                // Output is JPEG whatever the input format was, with quality passed straight to
                // Compress on its 0–100 scale.
                resizedImage.Compress(Bitmap.CompressFormat.Jpeg, quality, ms);
                return Task.FromResult(ms.ToArray());
            }
        }

        public static Bitmap ProcessedBitmap(Bitmap beforeProcessBitmap, string strRawImagePublicPath)
        {
            Bitmap processedBitmap = null;
            try
            {
                // processedBitmap holds the input from here on, so any failure below returns the
                // original bitmap unrotated.
                processedBitmap = beforeProcessBitmap;
                ExifInterface exif;
                int orientation;
                exif = new ExifInterface(strRawImagePublicPath);
                // A missing tag reads as 0, which is not 1, so it still enters the rotation
                // branch.
                orientation = exif.GetAttributeInt(ExifInterface.TagOrientation, 0);
                if (orientation != 1)
                {
                    Matrix matrix;
                    matrix = new Matrix();

                    // Tag values are handled in pairs: 3 and 4 rotate 180°, 5 and 6 rotate 90°, 7
                    // and 8 rotate −90°. Any other value, such as 0 or 2, leaves the matrix as
                    // identity, and the bitmap is still recreated as an unrotated copy.
                    switch (orientation)
                    {
                        case 3:
                            matrix.SetRotate(180);
                            break;

                        case 4:
                            matrix.SetRotate(180);
                            break;

                        case 5:
                            matrix.SetRotate(90);
                            break;

                        case 6:
                            matrix.SetRotate(90);
                            break;

                        case 7:
                            matrix.SetRotate(-90);
                            break;

                        case 8:
                            matrix.SetRotate(-90);
                            break;
                    }

                    // RECREATE BITMAP
                    processedBitmap = Bitmap.CreateBitmap(processedBitmap, 0, 0, processedBitmap.Width, processedBitmap.Height, matrix, true);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return processedBitmap;
        }

        public Task<byte[]> ResizeImageByFile(string filepath, float width, float height, int quality, int sampleSize = 4)
        {
            // InSampleSize makes the decoder read a reduced image. For example, 4 turns 4000×3000
            // into 1000×750. The scale below then brings it to the target: with width 800 the
            // factor is 0.8, giving 800×600.
            var options = new BitmapFactory.Options()
            {
                InScaled = true,
                InSampleSize = sampleSize,
                InDensity = (int)width,

            };
            Bitmap originalImage = BitmapFactory.DecodeFile(filepath, options);

            // A file that cannot be decoded yields an empty array rather than null or an
            // exception.
            if (originalImage == null)
            {
                return Task.FromResult(new byte[] { });
            }
            float width1 = originalImage.Width;
            float height1 = originalImage.Height;

            float scaleFactor = 0;
            // Same longer-side rule as ResizeImage, applied to the already subsampled size.
            if (width1 > height1)
            {
                scaleFactor = width / width1;
            }
            else
            {
                scaleFactor = height / height1;
            }

            float height2 = height1 * scaleFactor;
            float width2 = width1 * scaleFactor;

            Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)width2, (int)height2, false);
            using (MemoryStream ms = new MemoryStream())
            {
                resizedImage.Compress(Bitmap.CompressFormat.Jpeg, quality, ms);
                return Task.FromResult(ms.ToArray());
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Label passed with exception reports from ProcessedBitmap.
        /// </summary>
        private static readonly string _strModuleName = "ImageResizer";

        #endregion
    }
}
