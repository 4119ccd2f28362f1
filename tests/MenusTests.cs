/*
 * Checks the Room's menus: the quest list and details, a quest cleared from a news page link, a
 * beginner quest tied to a story, menu and ItemTop banners, the news notice mark, profile trophies
 * and loading tips. Tests read the screen text, the scene's controllers found with
 * FindObjectOfType and the recorded request lines. Tests that need other data copy the server
 * folder and rewrite answer files, including master data through AddMasterData, before
 * StartInTheRoom. That order matters, since the answers are read during the start.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Pocoran.Player;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Models;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Pocoran.Tests
{
    // The Room's menus: quests, banners, notice marks, tips while loading.
    public class MenusTests : PlayerTest
    {
        public MenusTests(ITestOutputHelper output) : base(output) { }

        [Fact]
        public void QuestListShowsEachQuestWithItsProgressAndATapShowsItsDetail()
        {
            StartInTheRoom();
            string screen = TapAndLook("btnQuest");
            Assert.Contains("txtName \"ともだちの部屋を3回訪問する\"", screen);
            Assert.Contains("txtPercent \"1/3\"", screen);
            Assert.Contains("txtName \"イベントのおでかけを5回する\"", screen);
            // The quest screen's banner cell is read from its controller, whose info id is
            // "banner_quest_event".
            Assert.Equal("banner_quest_event", Object.FindObjectOfType<BannerCellController>().info.id);
            screen = TapAndLook("normalContainer/cellPrefab(Clone)");
            Assert.Contains("txtTerm \"おでかけしてみよう\"", screen);
            Assert.Contains("txtQuantity \"100個\"", screen);
            TapAndLook("Button0");
            // Back must close the quest popup, so no QuestScenePopup is left in the screen text.
            screen = TapAndLook("btnBack");
            Assert.DoesNotContain("QuestScenePopup", screen);
        }

        [Fact]
        public void QuestClearedByAPagesFinishLinkShowsItsRewardAndMarksThePresents()
        {
            string server = Copy("server");
            File.WriteAllText(Path.Combine(server, "GET", "news", "event.html"),
                "<html><body><a href=\"colome:///invite/friend/finish?questId=301\">招待を投稿する</a></body></html>");
            // The history folder may not exist in the copied server, so it is made before the
            // answer file goes in.
            Directory.CreateDirectory(Path.Combine(server, "GET", "api", "users", "@me", "quest", "history"));
            File.WriteAllText(Path.Combine(server, "GET", "api", "users", "@me", "quest", "history", "301.json"),
                "{\"id\":205,\"kind\":\"normal\",\"name\":\"ともだちを招待する\",\"hints\":[{\"icon\":\"\",\"text\":\"ともだちを招待しよう\"}],"
                + "\"presents\":[{\"kind\":\"diamond\",\"itemId\":0,\"quantity\":10}],\"amount\":1,\"current\":1}");
            StartInTheRoom(server);
            TapAndLook("btnQuest");
            TapAndLook("m_Content/0");
            // The present requests made so far are counted, so the check below needs exactly one
            // more for the cleared reward.
            int presents = Host.Server.Requests.Count(r => r.ToString() == "GET /api/users/@me/presents");
            string screen = TapAndLook("招待を投稿する");
            Assert.Contains("txtName \"ともだちを招待する\"", screen);
            Assert.Contains("txtQuantity \"10個\"", screen);
            Assert.Equal(presents + 1, Host.Server.Requests.Count(r => r.ToString() == "GET /api/users/@me/presents")); // the present box reloads with the reward
        }

        [Fact]
        public void WelcomeQuestOfTheUsersStoryShowsItsDetailInTheRoom()
        {
            string server = Copy("server");
            string quests = Path.Combine(server, "GET", "api", "users", "@me", "quest.json");
            var list = JArray.Parse(File.ReadAllText(quests));
            // The beginner quest is added to the existing list with id 1 and order 1. Its id
            // matches the questId of the story entry added to the master data below.
            list.Add(JObject.Parse("{\"id\":1,\"kind\":\"beginner\",\"name\":\"おへやをかざろう\",\"hints\":[{\"icon\":\"\",\"text\":\"家具をおいてみよう\"}],"
                + "\"presents\":[{\"kind\":\"diamond\",\"itemId\":0,\"quantity\":5}],\"amount\":1,\"current\":0,\"order\":1}"));
            File.WriteAllText(quests, list.ToString());
            // The story links quest 1 to one package with no messages and no fingers.
            AddMasterData(server, "/api/caches/navi/story", "[{\"storyId\":1,\"questId\":1,\"packages\":[{\"packageId\":1,\"messages\":[],\"fingers\":[]}]}]");
            // An empty object answers the navi post asserted at the end.
            File.WriteAllText(Path.Combine(server, "POST", "api", "users", "@me", "navi.json"), "{}");
            QuestModel.SetQuests(null); // a new start holds no quests from an earlier one in this process
            StartInTheRoom(server);
            string screen = Look();
            Assert.Contains("txtTerm \"家具をおいてみよう\"", screen);
            Assert.Contains("txtCategory \"ダイヤ\"", screen);
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "POST /api/users/@me/navi");
        }

        [Fact]
        public void BannersOfTheMenuAndItemTopGoWhereTheirActionUrlSays()
        {
            StartInTheRoom();
            Look();
            var menuBanner = Object.FindObjectOfType<SingleBannerController>();
            // The ids are sorted so the check does not depend on the order the banners arrive in.
            Assert.Equal(new[] { "submenu_event", "submenu_snap" }, menuBanner.infos.Select(b => b.id).OrderBy(id => id));
            TapAndLook("bottomMenu/btnItem");
            TapAndLook("ItemTop/bottomBanner/btnBanner");
            Assert.Contains("https://app.example/", Application.OpenedUrls);
            // The page request is counted before the tap, so the top banner must fetch the page
            // exactly once.
            int before = Host.Server.Requests.Count(r => r.ToString() == "GET /news/event.html");
            string screen = TapAndLook("ItemTop/topBanner/wrapedScroll/m_Content/0");
            Assert.Equal(before + 1, Host.Server.Requests.Count(r => r.ToString() == "GET /news/event.html"));
            Assert.Contains("page \"https://app.example/news/event.html\"", screen);
        }

        [Fact]
        public void MenuBannerWhoseAnswerFailsStaysHiddenWithoutAnAlert()
        {
            string server = Copy("server");
            // A 500 on the submenu banner answer must not stop the Room or raise an alert.
            File.WriteAllText(Path.Combine(server, "GET", "api", "users", "@me", "banner", "submenu.json.status"), "500");
            StartInTheRoom(server);
            string screen = Look();
            Assert.Equal("Room", Host.ActiveScene);
            Assert.Contains("btnPatrol [tap]", screen);
            Assert.DoesNotContain("btnBanner", screen);
            // No "message" line anywhere means no alert text was rendered.
            Assert.DoesNotContain("message", screen);
        }

        [Fact]
        public void NewsMarkComesFromTheNewNotificationAnswerAndGoesOffOnceOpened()
        {
            StartInTheRoom();
            var menu = Object.FindObjectOfType<RightMenu>();
            // The news notice is on from the start, driven by the new notification answer.
            Assert.True(menu.btnNews.notice.activeSelf);
            TapAndLook("btnSwitch");
            TapAndLook("btnNews");
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "GET /announcement/event");
            // Opening news clears both the news mark and the switch button's mark.
            Assert.False(menu.btnNews.notice.activeSelf);
            Assert.False(menu.btnSwitch.notice.activeSelf);
        }

        [Fact]
        public void UsersTrophiesShowInTheProfilePopup()
        {
            StartInTheRoom();
            TapAndLook("btnSwitch");
            TapAndLook("btnProfile");
            // Only the child images that are enabled and have a sprite are shown trophies; their
            // names are compared in child order.
            var icons = Object.FindObjectOfType<TrophyUIController>().GetComponentsInChildren<UnityEngine.UI.Image>();
            Assert.Equal(new[] { "はじめてのおでかけ", "おしゃれさん" }, icons.Where(i => i.enabled && i.sprite != null).Select(i => i.name));
        }

        [Fact]
        public void TipsWhileLoadingComeFromTheLoadingViewsMasterData()
        {
            StartInTheRoom();
            // Loading the Room must have requested the tip image named in the loading view's
            // master data.
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "GET /tips/tips_01.png");
        }

        // Adds one master data entry (its path listed in the caches and answered by the bulk request).
        static void AddMasterData(string server, string apiPath, string json)
        {
            string caches = Path.Combine(server, "GET", "api", "caches.json");
            string bulk = Path.Combine(server, "POST", "api", "v2", "caches", "bulk.json");
            var c = JArray.Parse(File.ReadAllText(caches));
            var b = JArray.Parse(File.ReadAllText(bulk));
            c.Add(new JObject { ["apiPath"] = apiPath, ["hash"] = "1" });
            b.Add(new JObject { ["apiPath"] = apiPath, ["hash"] = "1", ["json"] = JArray.Parse(json) });
            File.WriteAllText(caches, c.ToString());
            File.WriteAllText(bulk, b.ToString());
        }
    }
}
