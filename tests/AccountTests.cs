/*
 * Drives the player through the title screen, the config popup and its web pages, the profile
 * editor and the new user's avatar selection. The tests assert on the screen text, the active
 * scene, saved PlayerPrefs and the requests the server recorded. Each test begins either on the
 * title through StartOnTheTitle or in the room through StartInTheRoom. It then taps named objects
 * and runs frames until the expected text appears. The local Tap helper polls the screen rather
 * than running a fixed number of frames, and Count tallies matching requests so a test can compare
 * totals before and after a tap.
 */
using System;
using System.IO;
using System.Linq;
using Pocoran.Player;
using Selririx.Pocoran.Brains;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Xunit.Abstractions;

namespace Pocoran.Tests
{
    // Account and settings: the Title's buttons, the config popup and its web pages, the profile and the new user's avatar.
    public class AccountTests : PlayerTest
    {
        public AccountTests(ITestOutputHelper output) : base(output) { }

        /// <summary>
        /// Starts the host with the server directory under data and the given storage, null where a
        /// test begins without a storage copy, then runs 150 frames before the first tap.
        /// </summary>
        void StartOnTheTitle(string storage)
        {
            Host.Start(Path.Combine(data, "server"), storage);
            EngineLoop.RunFrames(150);
        }

        // Taps, then runs frames until the screen shows what the tap leads to (no longer than TapAndLook waits).
        string Tap(string name, Func<string, bool> shown)
        {
            // Fails at once, naming the object, when the tap hits nothing, instead of waiting for
            // a screen that cannot come.
            Assert.True(Host.Tap(name), name + " is not shown");
            // Looks at most 30 times, 10 frames apart, so it waits up to 300 frames; for example,
            // text that appears between the third and fourth look is returned after 40 frames.
            for (int i = 0; i < 30; i++)
            {
                EngineLoop.RunFrames(10);
                string screen = Host.Look();
                if (shown(screen)) return screen;
            }
            // When no screen matched, returns Look()'s result without failing, so the caller's own
            // assertion on that screen reports what was shown.
            return Look();
        }

        /// <summary>
        /// Overload that waits until the screen contains the given text.
        /// </summary>
        string Tap(string name, string shown) { return Tap(name, s => s.Contains(shown)); }

        /// <summary>
        /// Counts recorded requests whose ToString equals request exactly; a given body must equal
        /// the whole body, while a null body accepts any body.
        /// </summary>
        int Count(string request, string body = null)
        {
            return Host.Server.Requests.Count(r => r.ToString() == request && (body == null || r.Body == body));
        }

        [Fact]
        public void LowCapacityModeIsConfirmedSetAndStarts()
        {
            StartOnTheTitle(null);
            // The title's config button asks before switching to low-capacity mode; two OKs
            // confirm and dismiss, after which the preference is 1 and the simple avatar select
            // scene is active.
            Assert.Contains("低負荷モードで起動します", TapAndLook("btnConfig"));
            Assert.Contains("低負荷モードに設定しました", TapAndLook("OK"));
            TapAndLook("OK");
            Assert.Equal(1, PlayerPrefs.GetInt("LowCapacityMode"));
            Assert.Equal("AvatarSelectSimple", Host.ActiveScene);
        }

        [Fact]
        public void SnsLoginPageHandsBackAUserWhoStartsInTheRoom()
        {
            StartOnTheTitle(null);
            // The setting button opens the SNS login page; its login link hands back user
            // poco0001, who is saved, requested a token with that username and placed in the Room
            // scene.
            Assert.Contains("page \"https://api.app.example/social/login\"", TapAndLook("btnSetting"));
            TapAndLook("ログイン");
            Assert.Equal("Room", Host.ActiveScene);
            Assert.Equal("poco0001", PlayerPrefs.GetString("user_login_id"));
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "POST /token/" && r.Body.Contains("username=poco0001"));
        }

        [Fact]
        public void InquiryOpensItsPageForASignedUpUser()
        {
            StartOnTheTitle(Copy("storage"));
            Assert.Contains("page \"https://api.app.example/inquiry\" \"お問い合わせ\"", TapAndLook("btnInquiry"));
        }

        /// <summary>
        /// Room, then the switch menu that reveals btnConfig, then the config popup; server is
        /// passed on so a test can open the config against a modified server copy.
        /// </summary>
        void OpenConfig(string server = null)
        {
            StartInTheRoom(server);
            Tap("btnSwitch", "btnConfig [tap]");
            Tap("btnConfig", "ConfigPopup(Clone)");
        }

        [Fact]
        public void SoundVolumeIsSavedAndReadBackAndBackClosesTheConfig()
        {
            OpenConfig();
            // The sound popup shows the slider at 1; after it is slid to 0.3, Button0 closes the
            // popup and the value must be stored under VolumeSetting.Bgm and shown again as 0.3 on
            // reopening.
            Tap("soundButton", "bgmVolumeSlider [tap] value 1");
            Assert.True(Host.Slide("soundConfigPopupPrefab(Clone)/bgmVolumeSlider", 0.3f));
            Tap("Button0", s => !s.Contains("Button0"));
            Assert.Equal(0.3f, PlayerPrefs.GetFloat("VolumeSetting.Bgm"));
            Assert.Contains("bgmVolumeSlider [tap] value 0.3", Tap("soundButton", "Button0"));
            Tap("Button0", s => !s.Contains("Button0"));
            // Back must close the whole config popup, not only the sound popup.
            Assert.DoesNotContain("ConfigPopup(Clone)", Tap("btnBack", s => !s.Contains("ConfigPopup(Clone)")));
        }

        [Fact]
        public void GraphicsAndNotificationsAreSentOnClose()
        {
            OpenConfig();
            Tap("graphicButton", "Button0");
            // Tapping the manekin limit toggle's handle and closing the graphics popup must leave
            // LowCapacityMode at 1.
            Tap("graphicConfigPopupPrefab(Clone)/manekinLimitToggle/handle", "Button0");
            Tap("Button0", s => !s.Contains("Button0"));
            Assert.Equal(1, PlayerPrefs.GetInt("LowCapacityMode"));
            Tap("notificationButton", "Button0");
            Tap("notificationConfigPopupPrefab(Clone)/gameToggle/handle", "Button0");
            // Subscribe requests made before this close are counted first, so the test checks that
            // closing adds exactly one, carrying this device's token, instead of expecting a fixed
            // total.
            int subscribed = Count("POST /api/users/@me/push-notify/subscribe");
            // Toggling alone sends no preference request; it goes out once, on close, with game
            // false after the toggle and friend still true.
            Assert.Equal(0, Count("POST /api/users/@me/push-notify/preference"));
            Tap("Button0", s => Count("POST /api/users/@me/push-notify/subscribe") > subscribed);
            Assert.Equal(1, Count("POST /api/users/@me/push-notify/preference", "game=false&friend=true"));
            Assert.Equal(subscribed + 1, Count("POST /api/users/@me/push-notify/subscribe", "token=" + Host.DeviceToken));
        }

        [Fact]
        public void EachWebPageOpensAndClosesByItsLink()
        {
            OpenConfig();
            // Each entry is a button and the path its page must load, split on the space; every
            // page has to open and then close by its close link before the next button is tapped.
            var pages = new[] { "passbookButton /passbook/@me", "giftHistoryButton /gift/@me", "snsCooperationButton /social/link",
                "agreementButton /policy", "helpButton /help", "contactButton /inquiry" };
            foreach (var cell in pages.Select(p => p.Split(' ')))
            {
                Tap(cell[0], "page \"https://api.app.example" + cell[1] + "\"");
                Tap("閉じる", s => !s.Contains("page \""));
            }
            Tap("btnBack", s => !s.Contains("ConfigPopup(Clone)"));
            // Once the config is closed, the news button opens the event announcement page with
            // its title.
            Assert.Contains("page \"https://api.app.example/announcement/event\" \"お知らせ\"", Tap("btnNews", "page \""));
        }

        [Fact]
        public void PageErrorShowsTheWebViewsPopupAndTheConfigStillCloses()
        {
            string server = Copy("server");
            // A help.status file holding 500 is written beside the GET help response in the copied
            // server.
            File.WriteAllText(Path.Combine(server, "GET", "help.status"), "500");
            OpenConfig(server);
            // The failed page shows the web view's generic error message; CLOSE dismisses it and
            // Back must still close the config popup.
            Assert.Contains("message \"不明なエラーが検出されました。\"", Tap("helpButton", "message"));
            Tap("CLOSE", s => !s.Contains("message"));
            Assert.DoesNotContain("ConfigPopup(Clone)", Tap("btnBack", s => !s.Contains("ConfigPopup(Clone)")));
        }

        [Fact]
        public void ProfileEditSavesTheNicknameAndCommentAndTheProfileShowsThem()
        {
            StartInTheRoom();
            Tap("btnSwitch", "btnProfile [tap]");
            string screen = Tap("btnProfile", "txtName");
            Assert.Contains("txtName \"ぽこ\"", screen);
            Assert.Contains("txtLevel \"Lv.1\"", screen);
            Tap("Button0", "btnSave");
            // An empty name shows the two-character validation message, and Save then sends no
            // profile request.
            Assert.True(Host.Type("profile/txtName", ""));
            Assert.Contains("txtValidationName \"2文字以上入力してください。\"", Host.Look());
            Tap("btnSave", "btnSave");
            Assert.Equal(0, Count("POST /api/users/@me/profile"));
            Assert.True(Host.Type("profile/txtName", "ぽこりん"));
            Assert.True(Host.Type("profile/txtBiography", "よろしくね"));
            Tap("btnSave", s => !s.Contains("btnSave"));
            // The body is unescaped before matching because the name and biography arrive
            // percent-encoded; reopening the profile must show both new values.
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "POST /api/users/@me/profile"
                && Uri.UnescapeDataString(r.Body).Contains("name=ぽこりん") && Uri.UnescapeDataString(r.Body).Contains("biography=よろしくね"));
            screen = Tap("btnProfile", "txtName");
            Assert.Contains("txtName \"ぽこりん\"", screen);
            Assert.Contains("txtBiography \"よろしくね\"", screen);
        }

        [Fact]
        public void NewUsersAvatarIsDressedUndressedResetAndSignsUpIntoTheRoom()
        {
            StartOnTheTitle(null);
            TapAndLook("btnStart");
            TapAndLook("btnChoice");
            Assert.Equal("AvatarSelectFree", Host.ActiveScene);
            var figure = UnityEngine.Object.FindObjectOfType<AvatarSelectFreeBrain>().manekin;
            // The new user's figure starts wearing only item -1001; each tap on the dress adds
            // -1002 or removes it again, and OrderBy makes the comparison ignore order.
            Assert.Equal(new long[] { -1001 }, figure.equipedOwnedIds);
            Assert.Contains("txtSelected \"ワンピース\"", TapAndLook("ワンピース"));
            Assert.Equal(new long[] { -1002, -1001 }, figure.equipedOwnedIds.OrderBy(i => i));
            TapAndLook("ワンピース");
            Assert.Equal(new long[] { -1001 }, figure.equipedOwnedIds);
            TapAndLook("ワンピース");
            // Reset must leave only -1001 in the outfit; the dress is then put on again so that
            // signing up includes it.
            TapAndLook("btnReset");
            Assert.Equal(new long[] { -1001 }, figure.outfit.GetEquipedIdentifiedId());
            TapAndLook("ワンピース");
            Assert.Contains("txtLevel \"Lv.1\"", Tap("btnNext", "txtLevel"));
            Assert.Equal("Room", Host.ActiveScene);
            // The sign-up body lists 1001 and 1002, the comma encoded as %2C, while the figure
            // held -1001 and -1002; the user lands in the Room saved as poco0001.
            Assert.Equal(1, Count("POST /api/users", "itemIds=1001%2C1002"));
            Assert.Equal("poco0001", PlayerPrefs.GetString("user_login_id"));
        }
    }
}
