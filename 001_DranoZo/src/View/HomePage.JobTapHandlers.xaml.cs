/*
 * Responds to taps and presses on the home page's job views. The constructor loads the XAML and
 * keeps its binding context as the view model; accepting a job passes the call on to that view
 * model, while the other handlers do nothing.
 */
using DranoZo.Model;
using DranoZo.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DranoZo.Controls;
namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        HomePageViewModel viewModel;
        public HomePage()
        {
            InitializeComponent();
            // This must run after InitializeComponent, which applies the XAML. A binding context
            // of another type throws InvalidCastException here.
            viewModel = (HomePageViewModel)BindingContext;
        }

        private void mycarousel_LongPressed(object sender, EventArgs e)
        {
        }

        private void mycarousel_LongPressed(object sender, SwipeContainer e)
        {
        }

        private void mycarousel_LongPressed(object sender, DetailsTapped e)
        {
        }
        private void Accept_Clicked(object sender, EventArgs e)
        {
            // If the binding context was null at construction, this throws NullReferenceException.
            viewModel.AcceptJob();
        }
        private async void Deny_Tapped(object sender, EventArgs e)
        {
        }

        private void Complete_Tapped(object sender, EventArgs e)
        {

        }

        private void Cancel_Tapped(object sender, EventArgs e)
        {

        }

        private void UnAssigned_Tapped(object sender, EventArgs e)
        {

        }


    }
}
