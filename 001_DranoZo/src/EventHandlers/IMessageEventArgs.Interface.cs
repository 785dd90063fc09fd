namespace DranoZo.EventHandlers
{
    /// <summary>
    /// Event arguments that carry only a text message.
    /// </summary>
    public interface IMessageEventArgs
    {
        string Message { get; }
    }
}
