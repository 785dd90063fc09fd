/*
 * Platform service that closes the running application.
 */
namespace DranoZo.DependencyServices
{
    public interface ICloseApplication
    {
        void CloseApp();
    }
}
