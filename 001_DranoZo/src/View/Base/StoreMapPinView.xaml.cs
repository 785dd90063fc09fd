/*
 * Map marker view that shows a delivery count over a marker image, using a red image for priority
 * stores. The view binds to itself, and its values are fixed when it is constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace DranoZo.View.Base
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class StoreMapPinView : AbsoluteLayout
    {
        string _display;
        /// <summary>
        /// Default image, replaced only when the pin is priority.
        /// </summary>
        string _imgSource = "count_marker.png";
        bool _isPriority;

        public StoreMapPinView(int DeliveryCount, bool isPriority)
        {
            InitializeComponent();
            _isPriority = isPriority;
            if (isPriority)
            {
                _imgSource = "count_marker_red.png";
            }
            // A count of 7 displays as "7".
            _display = $"{DeliveryCount}";
            // Binding to itself lets bindings read Display and ImgSource. These values are set
            // above and never change, so no change notification is needed.
            BindingContext = this;
        }

        public string Display { get { return _display; } }

        public bool IsPriority { get { return _isPriority; } }

        public string ImgSource { get { return _imgSource; } }
    }
}
