/*
 * Map polygon from Xamarin.Forms.Maps, a different Polygon type from the Google Maps one used
 * above, that exposes a Clicked event carrying ClickEventArgs.
 */
using System;
using Xamarin.Forms.Maps;

namespace DranoZo.Controls
{
    public class ClickEventArgs : EventArgs
    {
        public object SelectedPolygon { get; set; }
    }
    public class CustomPolygon : Polygon
    {
        public event EventHandler<ClickEventArgs> Clicked;
        public CustomPolygon()
        {
            // Subscribing its own handler means any raise of Clicked repaints this polygon's fill
            // dark red.
            this.Clicked += CustomPolygon_Click;
        }

        private void CustomPolygon_Click(object sender, ClickEventArgs e)
        {
            (sender as CustomPolygon).FillColor = System.Drawing.Color.DarkRed;
        }

    }
}
