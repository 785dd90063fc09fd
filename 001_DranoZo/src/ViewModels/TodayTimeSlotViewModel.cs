/*
 * Holds booking days and registered areas as observable collections whose setters notify the view
 * through SetProperty; the class has no loading logic of its own.
 */
using System.Collections.ObjectModel;
using DranoZo.Models;
using DranoZo.Validation;
using Xamarin.Forms;

namespace DranoZo.ViewModels
{
    public class TodayTimeSlotViewModel : ValidatableBase
    {
        #region Private Members

        ObservableCollection<BookingDayViewModel> bookingDays;
        ObservableCollection<AreaViewModel> registerAreas;

        #endregion

        #region Public Members

        public ObservableCollection<BookingDayViewModel> BookingDays
        {
            get { return bookingDays; }
            set
            {
                SetProperty(ref bookingDays, value, nameof(BookingDays));
            }
        }

        public ObservableCollection<AreaViewModel> RegisterAreas
        {
            get { return registerAreas; }
            set
            {
                SetProperty(ref registerAreas, value, nameof(RegisterAreas));
            }
        }
        /// <summary>
        /// Public fields rather than properties, so changing the selected area or day raises no
        /// change notification.
        /// </summary>
        public AreaViewModel CurrentSelectedArea;
        public BookingDayViewModel CurrentSelectedDay;
        #endregion

    }
}
