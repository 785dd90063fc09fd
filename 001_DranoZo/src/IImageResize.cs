/*
 * Platform image helpers that return bytes: they resize image data or an image file to a width,
 * height and quality, or read a file.
 */
using System.Threading.Tasks;

namespace DranoZo
{
    public interface IImageResize
    {
        Task<byte[]> ResizeImage(byte[] imageData, float width, float height, int quality);
        Task<byte[]> ResizeImageByFile(string filepath, float width, float height, int quality, int SampleSize);
        Task<byte[]> GetBytes(string filepath);
    }
}
