// Stand-in for Xamarin.Forms.GoogleMaps' Pin, Polygon, PinType, BitmapDescriptor and BitmapDescriptorFactory.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.GoogleMaps
{
    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }

    public class Pin : BindableObject
    {
        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(PinType), typeof(Pin), PinType.Generic);
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), null);
        public static readonly BindableProperty AddressProperty = BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin), null);
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(BitmapDescriptor), typeof(Pin), null);

        public PinType Type
        {
            get => (PinType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        public BitmapDescriptor Icon
        {
            get => (BitmapDescriptor)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        /// <summary>Any object the app attaches to the pin.</summary>
        public object Tag { get; set; }
    }

    public class Polygon : BindableObject
    {
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(Polygon), 1f);
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(Polygon), Color.Blue);
        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(Polygon), Color.Blue);
        public static readonly BindableProperty IsClickableProperty = BindableProperty.Create(nameof(IsClickable), typeof(bool), typeof(Polygon), false);

        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public Color FillColor
        {
            get => (Color)GetValue(FillColorProperty);
            set => SetValue(FillColorProperty, value);
        }

        /// <summary>Only a clickable polygon receives taps.</summary>
        public bool IsClickable
        {
            get => (bool)GetValue(IsClickableProperty);
            set => SetValue(IsClickableProperty, value);
        }

        public IList<Position> Positions { get; } = new ObservableCollection<Position>();

        /// <summary>Any object the app attaches to the polygon.</summary>
        public object Tag { get; set; }

        public event EventHandler Clicked;

        /// <summary>A tap on the polygon: raises Clicked when it is clickable; returns whether it was raised.</summary>
        public bool SendTap()
        {
            if (!IsClickable)
                return false;
            Clicked?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }

    public enum BitmapDescriptorType
    {
        Default,
        View
    }

    /// <summary>A pin icon. Here only its source is kept (nothing is drawn).</summary>
    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(BitmapDescriptorType type, View view, string id)
        {
            Type = type;
            View = view;
            Id = id;
        }

        /// <summary>Optional identity of the icon; platform factories may cache on it.</summary>
        public string Id { get; }
        public BitmapDescriptorType Type { get; }
        /// <summary>The Forms view the icon is drawn from (Type View).</summary>
        public View View { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromView(View view, string id = null)
        {
            if (view == null)
                throw new ArgumentNullException(nameof(view));
            return new BitmapDescriptor(BitmapDescriptorType.View, view, id);
        }
    }
}
