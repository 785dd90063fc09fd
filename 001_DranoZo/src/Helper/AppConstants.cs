namespace DranoZo.Helper
{
    /// <summary>
    /// Onboarding statuses sent by the server (Driver.OnbordStatus, BackgroundStatus upper-cased)
    /// and the screen names EssentialHelper routes them to. Constants, because they are case labels.
    /// </summary>
    public static class AppConstants
    {
        public const string DriverOnbordStatusCreate = "create";
        public const string DriverOnbordStatusUploadDocument = "upload_document";
        public const string DriverOnbordStatusDocumentIsVerified = "document_is_verified";
        public const string DriverOnbordStatusBankAccountInformationSaved = "bank_account_information_saved";
        public const string DriverOnbordStatusTrainingToBeDone = "training_to_be_done";
        public const string DriverOnbordStatusDriverOTPFailed = "driver_otp_failed";
        public const string DriverOnbordStatusTrainingDone = "training_done";
        public const string DriverOnbordStatusSeenDranoZoWelcome = "seen_dranozo_welcome";

        public const string BgStatusCheckConfirmed = "CONFIRMED";
        public const string BgStatusCheckCompleted = "COMPLETED";

        public const string ScreenNameUploadPage = "UploadPage";
        public const string ScreenNameBankAccountPage = "BankAccountPage";
        public const string ScreenNameTrainingBeingDonePage = "TrainingBeingDonePage";
        public const string ScreenNameBackgroundCheckPage = "BackgroundCheckPage";
        public const string ScreenNameGoOnlinePage = "GoOnlinePage";
        public const string ScreenNameMainTabbedPage = "MainTabbedPage";
        public const string ScreenNameHomePage = "HomePage";
        public const string ScreenNameLoginPage = "LoginPage";
    }
}
