/*
 * Exercises the outfit album reached from the profile popup, the contest entry shown in it, the
 * snap menu from the left banner, the like level detail and the field's vote object. Each test
 * starts in the room, sometimes against a server copy where a response file has been deleted or
 * rewritten, or given a 500 status. The tests assert on screen text and on which requests the
 * server recorded. OpenTheAlbum and Asked are shared by the album tests, and TapAndLook drives
 * every tap.
 */
using System.IO;
using System.Linq;
using Pocoran.Player;
using Xunit;
using Xunit.Abstractions;

namespace Pocoran.Tests
{
    // The outfit album (from the profile popup), its contest entry, the snap and everyone's outfit from the menu's
    // coordinate snap banner, and the like level detail.
    public class AlbumTests : PlayerTest
    {
        public AlbumTests(ITestOutputHelper output) : base(output) { }

        // The profile popup's album button; the album shows its help page the first time, closed by its link.
        string OpenTheAlbum(string server = null)
        {
            // Returns the screen after the help page is closed, so callers can assert on the album
            // list directly.
            StartInTheRoom(server);
            TapAndLook("rightMenu/btnSwitch");
            TapAndLook("rightMenu/btnProfile");
            Assert.Contains("page \"https://api.app.example/help/14\"", TapAndLook("popupPrefab(Clone)/coordeAlbumButton"));
            return TapAndLook("閉じる");
        }

        bool Asked(string request)
        {
            // True when any recorded request's ToString equals request exactly; bodies are
            // ignored.
            return Host.Server.Requests.Any(r => r.ToString() == request);
        }

        [Fact]
        public void TheAlbumListsTheOutfitsThatAreUnlockedLockedAndDeleted()
        {
            string screen = OpenTheAlbum();
            Assert.Contains("m_TextComponent \"おでかけ\"", screen);
            Assert.Contains("likeCountText \"イイネを押された回数：   5\"", screen);
            // Outfit 102 starts locked: the first lock tap sends unlocked and the second sends
            // locked, so the button toggles; a third tap unlocks it again because a locked
            // outfit's delete takes no tap.
            TapAndLook("itemPrefab(Clone)/avatarPlacementNode/uiPart/optionMenuBtn");
            TapAndLook("lockBtn");
            Assert.True(Asked("POST /api/users/@me/outfit-album/102/lock/unlocked"));
            TapAndLook("itemPrefab(Clone)/avatarPlacementNode/uiPart/optionMenuBtn");
            TapAndLook("lockBtn");
            Assert.True(Asked("POST /api/users/@me/outfit-album/102/lock/locked"));
            TapAndLook("itemPrefab(Clone)/avatarPlacementNode/uiPart/optionMenuBtn");
            TapAndLook("lockBtn");
            TapAndLook("itemPrefab(Clone)/avatarPlacementNode/uiPart/optionMenuBtn");
            // Deleting asks for confirmation, and after OK the delete request is sent and the
            // outing outfit leaves the list.
            Assert.Contains("message \"コーデを削除してもよろしいでしょうか？\"", TapAndLook("deleteBtn"));
            screen = TapAndLook("OK");
            Assert.True(Asked("POST /api/users/@me/outfit-album/102/delete"));
            Assert.DoesNotContain("\"おでかけ\"", screen);
        }

        [Fact]
        public void ALockedOutfitsDeleteButtonTakesNoTap()
        {
            OpenTheAlbum();
            TapAndLook("itemPrefab(Clone)/avatarPlacementNode/uiPart/optionMenuBtn");
            // Without an unlock first, deleteBtn brings up no confirmation.
            Assert.DoesNotContain("コーデを削除してもよろしいでしょうか？", TapAndLook("deleteBtn"));
        }

        [Fact]
        public void AFailedDeleteIsAnsweredWithTheErrorPopupAndTheOutfitStays()
        {
            string server = Copy("server");
            // Removing the delete response makes that request fail; replacing "locked" with
            // "unlocked" in the album list lets delete be tapped without unlocking first.
            File.Delete(Path.Combine(server, "POST", "api", "users", "@me", "outfit-album", "102", "delete.json"));
            File.WriteAllText(Path.Combine(server, "GET", "api", "users", "@me", "outfit-album.json"),
                File.ReadAllText(Path.Combine(server, "GET", "api", "users", "@me", "outfit-album.json")).Replace("\"locked\"", "\"unlocked\""));
            OpenTheAlbum(server);
            TapAndLook("itemPrefab(Clone)/avatarPlacementNode/uiPart/optionMenuBtn");
            TapAndLook("deleteBtn");
            // The communication error popup is shown after OK, and CANCEL leaves the outfit in the
            // list.
            Assert.Contains("通信エラーが発生しました", TapAndLook("OK"));
            Assert.Contains("m_TextComponent \"おでかけ\"", TapAndLook("CANCEL"));
        }

        [Fact]
        public void AFailedUnlockLeavesTheOutfitLockedWhenTheAlbumIsOpenedAgain()
        {
            string server = Copy("server");
            // Removing the unlock response makes the first lock tap fail.
            File.Delete(Path.Combine(server, "POST", "api", "users", "@me", "outfit-album", "102", "lock", "unlocked.json"));
            OpenTheAlbum(server);
            TapAndLook("itemPrefab(Clone)/avatarPlacementNode/uiPart/optionMenuBtn");
            Assert.Contains("通信エラーが発生しました", TapAndLook("lockBtn"));
            TapAndLook("CANCEL");
            // After leaving and reopening the album, delete still takes no tap, so the failed
            // unlock did not change the outfit's lock state.
            TapAndLook("btnBack");
            TapAndLook("rightMenu/btnProfile");
            TapAndLook("popupPrefab(Clone)/coordeAlbumButton");
            TapAndLook("itemPrefab(Clone)/avatarPlacementNode/uiPart/optionMenuBtn");
            Assert.DoesNotContain("コーデを削除してもよろしいでしょうか？", TapAndLook("deleteBtn"));
        }

        [Fact]
        public void TheTitleIsSentAndCommentsAreListedSentAndDeleted()
        {
            OpenTheAlbum();
            Assert.True(Host.Type("itemPrefab(Clone)/avatarPlacementNode/avatarPartPrefab(Clone)/titleText", "ゆきのひコーデ"));
            Look();
            // The title is checked in the body in its percent-encoded form rather than as text.
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "POST /api/users/@me/outfit-album/info" && r.Body.Contains("%E3%82%86%E3%81%8D"));
            string screen = TapAndLook("itemPrefab(Clone)/avatarPlacementNode/uiPart/commentButton");
            Assert.Contains("messageText \"すてきなコーデ！\"", screen);
            Assert.Contains("messageText \"ありがとう\"", screen);
            Assert.True(Host.Type("commentInputField", "にあってる！"));
            TapAndLook("sendButton");
            Assert.True(Asked("POST /api/users/@me/outfit-album-comment/102/send"));
            // Holding a comment cell brings up the delete balloon; comment 1 is deleted and its
            // message leaves the list, while outfit 102's send request was seen before.
            HoldAndLook("cellPrefab(Clone)/contentsTransparentBG");
            screen = TapAndLook("deleteBalloon");
            Assert.True(Asked("POST /api/users/@me/outfit-album-comment/1/delete"));
            Assert.DoesNotContain("messageText \"ありがとう\"", screen);
        }

        [Fact]
        public void AnEntrysDetailShowsItsItemsAndOffersToWearItOverTheFiguresOutfit()
        {
            OpenTheAlbum();
            // Tapping the avatar fetches outfit 102's detail, listing its dress, and the okigae
            // button asks whether to change into this outfit.
            string screen = TapAndLook("Avatar");
            Assert.True(Asked("GET /api/users/@me/outfit-album/102/detail"));
            Assert.Contains("ワンピース [tap]", screen);
            screen = TapAndLook("CoordinateAlbumProfile(Clone)/bgObject/avatarPlacementNode(Clone)/uiPart/okigaeButton");
            Assert.Contains("message \"このコーデに着替えますか？\"", screen);
        }

        [Fact]
        public void AnOutfitChangeThatTheServerRefusesCanBeAskedAgain()
        {
            string server = Copy("server");
            // Without the response for outfit change 1 the change fails; after OK the same button
            // must ask again rather than stay blocked.
            File.Delete(Path.Combine(server, "POST", "api", "users", "@me", "outfits", "1.json"));
            OpenTheAlbum(server);
            TapAndLook("Avatar");
            const string okigae = "CoordinateAlbumProfile(Clone)/bgObject/avatarPlacementNode(Clone)/uiPart/okigaeButton";
            TapAndLook(okigae);
            TapAndLook("OK");
            Assert.Contains("message \"このコーデに着替えますか？\"", TapAndLook(okigae));
        }

        [Fact]
        public void TheContestEntryIsShownAndCancelled()
        {
            string screen = OpenTheAlbum();
            // The album header shows the contest entry; cancelling it sends entry-cancel for
            // contest 11 and removes the contest name from the screen.
            Assert.Contains("headerText \"ふゆのコーデコンテスト 予選\"", screen);
            Assert.Contains("message \"このコーデのエントリーを\\n解除しますか？\"", TapAndLook("dropEntryButton"));
            screen = TapAndLook("OK");
            Assert.True(Asked("POST /api/users/@me/contest/11/entry-cancel"));
            Assert.DoesNotContain("ふゆのコーデコンテスト", screen);
        }

        [Fact]
        public void TheSnapBannerOpensTheSnapMenuWithEveryonesOutfitAndTheRanking()
        {
            StartInTheRoom();
            // The snap button is absent until the banner opens the snap menu; buttonSnap fetches
            // outfit samples for gacha 1 and lists thumbnails.
            Assert.DoesNotContain("buttonSnap", Look());
            Assert.Contains("buttonSnap [tap]", TapAndLook("leftMenu/banners/btnBanner"));
            string screen = TapAndLook("CoordeSnapMenu(Clone)/Root/buttonSnap");
            Assert.True(Asked("GET /api/users/@me/gacha/1/outfit-samples"));
            Assert.Contains("avatarThumbnailBtn [tap]", screen);
            // coverView closes the samples; buttonSnap2 first shows a page, closed by its link,
            // then the ranking with a friend's name and like count.
            TapAndLook("coverView");
            TapAndLook("leftMenu/banners/btnBanner");
            TapAndLook("CoordeSnapMenu(Clone)/Root/buttonSnap2");
            screen = TapAndLook("閉じる");
            Assert.Contains("textName \"ともだち\"", screen);
            Assert.Contains("textLikeCount \"イイネを押された数：12\"", screen);
        }

        [Fact]
        public void TheRankingClosesWhenItCannotBeLoaded()
        {
            string server = Copy("server");
            // A 500 status for the ranking means that after the page's close link, the error
            // popup's CANCEL and the popup's own close button must leave no CoordeSnapTwoPopup
            // behind.
            File.WriteAllText(Path.Combine(server, "POST", "api", "users", "@me", "outfit-album", "ranking.json.status"), "500");
            StartInTheRoom(server);
            TapAndLook("leftMenu/banners/btnBanner");
            TapAndLook("CoordeSnapMenu(Clone)/Root/buttonSnap2");
            TapAndLook("閉じる");
            TapAndLook("CANCEL");
            TapAndLook("CoordeSnapTwoPopup(Clone)/buttonClose");
            Assert.Null(UnityEngine.GameObject.Find("CoordeSnapTwoPopup(Clone)"));
        }

        [Fact]
        public void TheLikeLevelDetailShowsTheLevelAndTheLikesToTheNext()
        {
            StartInTheRoom();
            TapAndLook("rightMenu/btnSwitch");
            TapAndLook("rightMenu/btnProfile");
            // The profile's like level detail shows the current level and the likes still needed
            // for the next one.
            string screen = TapAndLook("popupPrefab(Clone)/likeLevelDetailButton");
            Assert.Contains("txtCurrent \"ブロンズ\"", screen);
            Assert.Contains("txtNext \"あと10いいね\"", screen);
        }

        [Fact]
        public void TheFieldsVoteObjectTakesATicketListsTheEntriesAndSendsOnePickAPage()
        {
            StartInTheRoom();
            TapAndLook("bottomMenu/btnTreasure");
            // The vote object first asks with a GET prepare; Button1 confirms with a POST prepare
            // and lists the contest's entries.
            Assert.Contains("text1 \"投票しますか？\"", TapAndLook("vote/eventCollider"));
            Assert.True(Asked("GET /api/users/@me/vote/prepare/21"));
            string screen = TapAndLook("simpleImageConfirmPopupControllerPrefab(Clone)/Button1");
            Assert.True(Asked("POST /api/users/@me/vote/prepare/21"));
            Assert.Contains("titleText \"クリスマスコーデコンテスト\"", screen);
            Assert.Contains("title \"ツリーのドレス\"", screen);
            const string pick = "voteTargetListPagePrefab(Clone)/item2/voteButton/button";
            // The pick button is tapped as named and then with #2 and #3; the second tap shows
            // page 3/3 and the third closes the list.
            TapAndLook(pick);
            Assert.Contains("pageText \"3/3\"", TapAndLook(pick + "#2"));
            Assert.DoesNotContain("titleText", TapAndLook(pick + "#3"));
            // One vote is sent for contest 21 with contestVoteId 301 and entries 2102, 2105 and
            // 2108, leaving 2 of commodity 500010 and the outing brain idle.
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "POST /api/users/@me/vote/21" && r.Body.Contains("contestVoteId=301") && r.Body.Contains("2102%2C2105%2C2108"));
            Assert.Equal(2, Selririx.Pocoran.Managers.OwnedItemManager.Instance.GetCommodityItemCount(500010));
            Assert.True(Selririx.Pocoran.Brains.OutingBrain.Instance.IsIdle);
        }

        [Fact]
        public void TheVoteObjectTellsAnAfternoonVoteStartOnTheDaysClock()
        {
            string server = Copy("server");
            string bulk = Path.Combine(server, "POST", "api", "v2", "caches", "bulk.json");
            // voteStartAt in the cached bulk data is rewritten to a 15:00 time without a zone
            // suffix, so the message must name the hour exactly as written.
            File.WriteAllText(bulk, File.ReadAllText(bulk).Replace("\"voteStartAt\":\"2026-12-01T00:00:00Z\"", "\"voteStartAt\":\"2026-12-20T15:00:00\""));
            StartInTheRoom(server);
            TapAndLook("bottomMenu/btnTreasure");
            Assert.Contains("15：00からです。", TapAndLook("vote/eventCollider"));
        }

        [Fact]
        public void AVoteOfTwoPagesIsSentAfterTheSecondPick()
        {
            string server = Copy("server");
            string prepare = Path.Combine(server, "POST", "api", "users", "@me", "vote", "prepare", "21.json");
            // The regex drops the entries whose contestEntryId is 2107, 2108 or 2109 from the
            // prepare response, so the vote is sent after the second pick with only 2102 and 2105.
            File.WriteAllText(prepare, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(prepare), ",\\{\"contestEntryId\":210[789][^}]*\\}", ""));
            StartInTheRoom(server);
            TapAndLook("bottomMenu/btnTreasure");
            TapAndLook("vote/eventCollider");
            TapAndLook("simpleImageConfirmPopupControllerPrefab(Clone)/Button1");
            const string pick = "voteTargetListPagePrefab(Clone)/item2/voteButton/button";
            TapAndLook(pick);
            Assert.DoesNotContain("titleText", TapAndLook(pick + "#2"));
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "POST /api/users/@me/vote/21" && r.Body.Contains("2102%2C2105"));
        }
    }
}
