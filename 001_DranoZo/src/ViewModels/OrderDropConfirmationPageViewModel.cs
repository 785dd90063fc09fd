/*
 * Holds a captured drop-off signature both as a displayable ImageSource and as raw bytes, each
 * bindable.
 */
using DranoZo.Resx;
using DranoZo.Validation;
using Xamarin.Forms;

namespace DranoZo.ViewModels
{
    public class OrderDropConfirmationPageViewModel : ValidatableBase
    {
        public ImageSource imgSignaturePad;
        public ImageSource ImgSignaturePad
        {
            get { return imgSignaturePad; }
            set
            {
                // Each setter calls SetProperty and then also calls OnPropertyChanged with the
                // property's name.
                SetProperty(ref imgSignaturePad, value);
                OnPropertyChanged("ImgSignaturePad");
            }
        }
        byte[] signatureByte;
        public byte[] SignatureBytes
        {
            get => signatureByte;
            set
            {
                 SetProperty(ref signatureByte, value);
                OnPropertyChanged("SignatureBytes");

            }
        }
        public OrderDropConfirmationPageViewModel()
        {
        }
    }
}
