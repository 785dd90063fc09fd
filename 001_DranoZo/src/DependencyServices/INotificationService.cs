/*
 * Asynchronously registers or unregisters with a notification hub, and returns a boolean result
 * for each.
 */
using System.Threading.Tasks;
namespace DranoZo.DependencyServices
{
    public interface INotificationService
    {
        Task<bool> RegisterNotificationHub();
        Task<bool> UnRegisterNotificationHub();
    }
}
