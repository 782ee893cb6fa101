/*
 * Checks that a fresh AppDriver opens on LoginPage, with a username entry and a password entry
 * that hides its text.
 */
using DorraTra.Views;
using Xamarin.Forms;
using Xunit;

namespace DorraTra.Tests
{
    public class StartTests
    {
        [Fact]
        public void App_starts_on_the_login_page_with_its_fields()
        {
            using var app = new AppDriver();
            var login = Assert.IsType<LoginPage>(app.Page);
            Assert.NotNull(app.Find<Entry>(login, "txtUsername"));
            Assert.True(app.Find<Entry>(login, "txtPassword").IsPassword);
        }
    }
}
