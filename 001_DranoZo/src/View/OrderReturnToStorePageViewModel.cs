/*
 * Holds a signature as a displayable image and as raw bytes, exposing both as bindable properties.
 * Each setter stores the value through SetProperty and then raises the change notification itself.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace DranoZo.View
{
    public class OrderReturnToStorePageViewModel : Validation.ValidatableBase
    {
        /// <summary>
        /// Assigning this public field directly skips the setter, so no change notification is
        /// raised.
        /// </summary>
        public ImageSource imgSignaturePad;

        public ImageSource ImgSignaturePad
        {
            get => imgSignaturePad;
            set
            {
                SetProperty(ref imgSignaturePad, value, nameof(ImgSignaturePad));
                // Runs unconditionally, whatever SetProperty returned.
                OnPropertyChanged(nameof(ImgSignaturePad));
            }
        }
        byte[] signatureByte;
        public byte[] SignatureBytes
        {
            get => signatureByte;
            set
            {
                SetProperty(ref signatureByte, value, nameof(SignatureBytes));
                OnPropertyChanged(nameof(SignatureBytes));
            }
        }
        public OrderReturnToStorePageViewModel()
        {

        }
    }
}
