using System.Linq;
using DorraTra.Models.Authenticate;
using DorraTra.Views;
using Xamarin.Forms;
using Xunit;

namespace DorraTra.Tests
{
    public class LoginTests
    {
        [Fact]
        public void S1_password_login_opens_the_main_page_in_the_users_language()
        {
            using var app = new AppDriver();
            app.LogIn("admin", "admin1");
            Assert.IsType<MainPage>(app.Page);
            Assert.Equal("admin", (app.App.Properties["loginResponse"] as Response).Username);
            Assert.Equal("RO", Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.CurrentCulture.Name.ToUpper());
        }
    }
}
