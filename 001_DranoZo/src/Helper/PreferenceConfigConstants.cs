namespace DranoZo.Helper
{
    /// <summary>
    /// Keys of values kept in the device storage (SecureStorage) and read by Common.GetPreferenceConfig.
    /// </summary>
    public static class PreferenceConfigConstants
    {
        /// <summary>Lowest job id whose feedback is still collected.</summary>
        public const string FeedbackJobSourceStartsAt = "FeedbackJobSourceStartsAt";
    }
}
