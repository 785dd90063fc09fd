namespace DranoZo.Interface
{
    /// <summary>
    /// Push notification codes, as the "ncd" value of a push carries them (NotificationMessage.NotifyCode);
    /// each name is the code's text (AppConfig.NotifyCode_*).
    /// </summary>
    public enum EnumNotifyCode
    {
        NewDeliveryArrive
    }
}
