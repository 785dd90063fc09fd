/*
 * Holds the image file names for five return-reason choices, each raising change notifications so
 * a bound page can swap the images.
 */
using DranoZo.Validation;
namespace DranoZo.ViewModels
{
    public class CloseOrderReturnReasonViewModel : ValidatableBase
    {
        /// <summary>
        /// The package-contents choice starts with the green radio-button image and the other four
        /// with the outline image, so a bound page opens with that first choice marked.
        /// </summary>
        public CloseOrderReturnReasonViewModel()
        {
            ImgPackageContentsSrc = "radiobuttongreen.png";
            ImgPackageDamageSrc = "circleoutline.png";
            ImgCustomerUnreachableSrc = "circleoutline.png";
            ImgDriverFailureSrc = "circleoutline.png";
            ImgDspOtherReasonSrc = "circleoutline.png";
        }
        /// <summary>
        /// Each field backs the property of the same name below and is filled through its setter in
        /// the constructor.
        /// </summary>
        private string imgPackageContentsSrc;
        private string imgPackageDamageSrc;
        private string imgCustomerUnreachableSrc;
        private string imgDriverFailureSrc;
        private string imgDspOtherReasonSrc;

        public string ImgPackageContentsSrc
        {
            get { return imgPackageContentsSrc; }
            set { SetProperty(ref imgPackageContentsSrc, value); }
        }
        public string ImgPackageDamageSrc
        {
            get { return imgPackageDamageSrc; }
            set { SetProperty(ref imgPackageDamageSrc, value); }
        }
        public string ImgCustomerUnreachableSrc
        {
            get { return imgCustomerUnreachableSrc; }
            set { SetProperty(ref imgCustomerUnreachableSrc, value); }
        }
        public string ImgDriverFailureSrc
        {
            get { return imgDriverFailureSrc; }
            set { SetProperty(ref imgDriverFailureSrc, value); }
        }
        public string ImgDspOtherReasonSrc
        {
            get { return imgDspOtherReasonSrc; }
            set { SetProperty(ref imgDspOtherReasonSrc, value); }
        }

    }
}
