/*
 * Defines an attached Errors property that holds a read-only list of messages, and shows or hides
 * a BorderEffect on the view carrying it as that list changes. Setting it, for example through
 * SetErrors, fires OnPropertyErrorsChanged, which adds one BorderEffect for a non-empty list and
 * removes one for an empty list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DranoZo.Effects;
using Xamarin.Forms;

namespace DranoZo.Validation
{
    public class Validation
    {
       
        /// <summary>
        /// The default is Validator.EmptyErrorsCollection, and OneWayToSource makes values set on
        /// the view flow to a bound source, not from it.
        /// </summary>
        public static readonly BindableProperty ErrorsProperty =
            BindableProperty.CreateAttached(
                "Errors",
                typeof(ReadOnlyCollection<string>),
                typeof(Validation),
                Validator.EmptyErrorsCollection,
                BindingMode.OneWayToSource,
               propertyChanged: OnPropertyErrorsChanged);
        public static ReadOnlyCollection<string> GetErrors(BindableObject element)
        {
            return (ReadOnlyCollection<string>)element.GetValue(ErrorsProperty);
        }
        public static void SetErrors(BindableObject element, ReadOnlyCollection<string> value) =>
                                            element.SetValue(ErrorsProperty, value);


        static void OnPropertyErrorsChanged(BindableObject element, object oldValue, object newValue)
        {
            // Non-View elements and null old or new values are ignored; the old value only gates
            // the change and is never compared.
            if (!(element is Xamarin.Forms.View view) || oldValue == null || newValue == null)
            {
                return;
            }
            var errors = (ReadOnlyCollection<string>)newValue;

            if (errors.Any())
            {
                // A BorderEffect is added on a change whose list is non-empty, unless one is
                // already attached.
                if (!view.Effects.Any(e => e is BorderEffect))
                {
                    view.Effects.Add(new BorderEffect());
                }
                return;
            }

            // An empty list removes the first BorderEffect found, if any; the add above is
            // guarded, so this code never attaches a second one.
            var borderEffect = view.Effects.FirstOrDefault(e => e is BorderEffect);
            if (borderEffect != null)
            {
                view.Effects.Remove(borderEffect);
            }
        }
    }
}
