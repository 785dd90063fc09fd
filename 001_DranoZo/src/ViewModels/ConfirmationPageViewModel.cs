/*
 * Builds a preview ImageSource for a file path by shrinking the image through the platform
 * IImageResize service. It falls back to a placeholder file when resizing yields no bytes.
 */
using System.IO;
using System.Threading.Tasks;
using DranoZo.DependencyServices;
using DranoZo.Helper;
using DranoZo.MVVM;
using Xamarin.Forms;

namespace DranoZo.ViewModels
{
    public class ConfirmationPageViewModel:BindableBase
    {
        static readonly string _strModuleName = "ConfirmationPageViewModel";

        #region ImageSource

        /// <summary>
        /// Returns null for a null or empty path and after any exception. The "noimage.png"
        /// placeholder is returned as a file source without resizing.
        /// </summary>
        public async Task<ImageSource> MakeThumbnailImage(string filePath)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "MakeThumbnailImage", "Filepath :  " + filePath);

                if (!string.IsNullOrEmpty(filePath))
                {
                    if (filePath == "noimage.png")
                    {
                        return await Task.FromResult(ImageSource.FromFile(filePath));
                    }

                    var imageResizeningResult = await DependencyService.Get<IImageResize>().ResizeImageByFile(filePath, 250f, 250f, 70, 4);
                    byte[] imageBytes = imageResizeningResult;
                    if (imageBytes.Length == 0)
                    {
                        return await Task.FromResult(ImageSource.FromFile("noimage.png"));
                    }

                    // The stream factory makes a new MemoryStream over the same bytes on every
                    // call, so the source can be loaded more than once.
                    return await Task.FromResult(ImageSource.FromStream(() => new MemoryStream(imageBytes)));
                }
            }
            catch (System.Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return null;
        }
        #endregion
    }
}
