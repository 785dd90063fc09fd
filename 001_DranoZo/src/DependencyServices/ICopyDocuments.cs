/*
 * Platform file operations: copying a document, saving a byte array to a destination path and file
 * name, and deleting a file.
 */
using System.Threading.Tasks;

namespace DranoZo.DependencyServices
{
    public interface ICopyDocuments
    {
        Task<bool> CopyDocument(string path, string filename);
        Task<string> SaveFile(byte[] byteArray, string DistinationPath,string filenam, string SourcePath = "",bool IsPrivateLocation = false);
        Task<bool> DeleteFile(string filename);
    }
}
