/*
 * Event argument type that carries one read-only message string, set once through its constructor.
 */
namespace DranoZo.EventHandlers
{
  //https://docs.microsoft.com/en-us/dotnet/standard/events/how-to-raise-and-consume-events

  public interface IMessageEventArgs
  {
    string Message { get; }
  }

  public class MessageEventArgs : IMessageEventArgs
  {
    public MessageEventArgs(string message)
    {
      Message = message;
    }
    public string Message { get; }
  }
}
