/*
 * Runs the app twice through scripted touches: a first start with no saved city picks 上海 from the
 * city list, and a second start goes straight to the main page.
 */
using Lantavik.Util;
using Xunit;

namespace Lantavik.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartPicksACityThenSecondStartOpensMainPage()
        {
            // Removing the stored settings and clearing the cached city makes this a first start.
            Setup.Forget("user_city", "allow_location", "address");
            UserSettingUtil.City = null;

            string first = PhoneRun.Touches("tap ItemList 2", "ok", "back", "ok");
            Assert.StartsWith("== /Views/CityView.xaml", first);
            Assert.Contains("  2. 上海", first);
            Assert.Contains("需要使用您的位置信息", first);
            Assert.Contains("== /MainPage.xaml", first);
            Assert.Matches(@"AppName: .*\(上海\)", first);
            Assert.Contains("the app has ended", first);
            Assert.Equal("浦东", Models.Addresses.Districts[1].Name);

            // Only the in-memory city is cleared, so the second run must find 上海 in what the first
            // run stored.
            UserSettingUtil.City = null;
            string second = PhoneRun.Touches("back", "cancel");
            Assert.StartsWith("== /MainPage.xaml", second);
            Assert.Matches(@"AppName: .*\(上海\)", second);
            Assert.DoesNotContain("the app has ended", second);
        }
    }
}
