/*
 * Platform query for whether the app is currently in the background.
 */
namespace DranoZo.DependencyServices
{
   public interface IGetAppState
    {
        bool appIsInBackground();
    }
}
