using DranoZo.Database;
using DranoZo.Models;
using DranoZo.View;
using Xunit;

namespace DranoZo.Tests
{
    public class StartUpTests
    {
        [Fact]
        public void FreshInstallShowsLoginAndAStoredSignInShowsTheMenu()
        {
            using var phone = new Phone();
            phone.Start().WaitFor<LoginPage>();

            App.Database.Driver.InsertAsync(new Driver { Driverid = 1, DriverToken = "token", FullName = "Dana Reyes" }).Wait();
            phone.Start();

            Assert.IsType<MenuPage>(((Xamarin.Forms.NavigationPage)Xamarin.Forms.Application.Current.MainPage).CurrentPage);
            phone.WaitFor<MyDashboardPage>();
        }
    }
}
