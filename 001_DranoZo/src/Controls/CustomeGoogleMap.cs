/*
 * Frame that holds route data for a map and draws nothing itself. It stores source and destination
 * addresses, an optional middle point, pin image ids and a size. Each constructor reports any
 * exception through Common.Instance.SendExceptionMail.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DranoZo.Controls
{
    using DranoZo.Helper;
    using DranoZo.Models;

    public class CustomeGoogleMap:Frame
    {
        const string _strModuleName = "CustomeGoogleMap";
        public List<CustomPin> CustomPins { get; set; }
        public String SourceAddress { get; set; }
        public String DestinationAddress { get; set; }
        public String PointOneAddress { get; set; }
        public String SourcePinImage { get; set; }
        public String DestinationPinImage { get; set; }
        /// <summary>
        /// These share their names with the inherited Height and Width and hide them. Reads through
        /// a CustomeGoogleMap reference get these stored floats, not the laid-out size.
        /// </summary>
        public float Height { get; set; }
        public float Width { get; set; }

        public CustomeGoogleMap(String SourceAddress, String DestinationAddress, float Height, float Width, String SourcePinId = "", String DestinationPinId = "")
        {
            try
            {
                this.SourceAddress = SourceAddress;
                this.DestinationAddress = DestinationAddress;
                this.SourcePinImage = SourcePinId;
                this.DestinationPinImage = DestinationPinId;
                this.Height = Height;
                this.Width = Width;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Works like the two-point form, but the argument order puts pointOne between source and
        /// destination, and it is stored in PointOneAddress.
        /// </summary>
        public CustomeGoogleMap(String SourceAddress, String pointOne,  String DestinationAddress, float Height, float Width, String SourcePinId = "", String DestinationPinId = "")
        {
            try
            {
                this.SourceAddress = SourceAddress;
                this.DestinationAddress = DestinationAddress;
                this.SourcePinImage = SourcePinId;
                this.PointOneAddress = pointOne;
                this.DestinationPinImage = DestinationPinId;
                this.Height = Height;
                this.Width = Width;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
    }
}
