/*
 * Tests the friends popup opened through the right menu's switch, covering the list's sort and
 * search, recommended users, user search, and sent and received requests. It also covers other
 * players' profiles, room visits, the invitation page from the left menu and the activity history.
 * Each test starts in the room, one against a server copy with a rewritten response. The tests
 * assert on screen text and on recorded requests, matched exactly through Asked or by body
 * content. Rows are addressed with prefixes such as friend:0 and issuer:line, as they stand.
 */
using System.IO;
using System.Linq;
using Pocoran.Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

namespace Pocoran.Tests
{
    // The friends popup (RightMenu's btnFriend; LeftMenu's opens it on the invitation page), other players' profiles,
    // greetings, the activity history and the friends' messages.
    public class FriendsTests : PlayerTest
    {
        public FriendsTests(ITestOutputHelper output) : base(output) { }

        /// <summary>
        /// Returns the screen with the friends popup open, so callers can assert on the list first.
        /// </summary>
        string OpenTheFriendsPopup(string server = null)
        {
            StartInTheRoom(server);
            TapAndLook("rightMenu/btnSwitch");
            return TapAndLook("rightMenu/btnFriend");
        }

        bool Asked(string request)
        {
            // True when any recorded request's ToString equals request exactly; bodies are
            // ignored.
            return Host.Server.Requests.Any(r => r.ToString() == request);
        }

        [Fact]
        public void TheFriendsListShowsNamesAndLevelsAndSortsByName()
        {
            string screen = OpenTheFriendsPopup();
            Assert.Contains("friendCountText \"2\"", screen);
            Assert.Contains("nameText \"ともだち\"", screen);
            Assert.Contains("levelText \"Lv.5\"", screen);
            // Sorting by syllabary refetches page 1 ordered by name; the search that follows must
            // keep order=name in its body, and the count drops from 2 to 1.
            TapAndLook("narrowingHeaderPrefab(Clone)/sortButtonController/triangleButton");
            TapAndLook("friendSortFunctionPrefab(Clone)/syllabarySort");
            Assert.True(Asked("GET /api/users/@me/friends?page=1&order=name"));
            Assert.True(Host.Type("narrowingHeaderPrefab(Clone)/searchField", "なか"));
            Assert.Contains("friendCountText \"1\"", Look());
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "POST /api/users/@me/friends/search" && r.Body.Contains("order=name"));
        }

        [Fact]
        public void ARecommendedUserGetsAFriendRequestAndTheSearchFindsOthersByName()
        {
            OpenTheFriendsPopup();
            // The user search tab lists a recommended user; the friend request is confirmed and
            // sent to user 6, and then a name search shows its own subtitle and result.
            string screen = TapAndLook("userSearchPageController/tabController/button");
            Assert.Contains("nameText \"さくら\"", screen);
            Assert.Contains("この方に\\n友だち申請しますか？", TapAndLook("friend:0/friendRequestButton"));
            Assert.Contains("この方に\\n友だち申請を送りました。", TapAndLook("thumbnailConfirmPopupPrefab(Clone)/Button1"));
            Assert.True(Asked("POST /api/users/@me/friends/6"));
            TapAndLook("thumbnailConfirmPopupPrefab(Clone)/Button1");
            Assert.True(Host.Type("userSearchPageController/searchField", "もも"));
            screen = Look();
            Assert.Contains("subTitleText \"けんさく結果\"", screen);
            Assert.Contains("nameText \"もも\"", screen);
        }

        [Fact]
        public void AClearedSearchBringsBackTheRecommendedUsersWithoutTheFoundOnes()
        {
            OpenTheFriendsPopup();
            TapAndLook("userSearchPageController/tabController/button");
            Assert.True(Host.Type("userSearchPageController/searchField", "もも"));
            Assert.Contains("nameText \"もも\"", Look());
            // Clearing the field brings back the recommended users, and the user found by the
            // search must not stay in the rows.
            Assert.True(Host.Type("userSearchPageController/searchField", ""));
            string screen = Look();
            Assert.Contains("nameText \"さくら\"", screen);
            Assert.DoesNotContain("nameText \"もも\"", screen);
        }

        [Fact]
        public void ASentRequestIsCancelledAndAReceivedOneApprovedAndRefused()
        {
            OpenTheFriendsPopup();
            Assert.Contains("nameText \"はなこ\"", TapAndLook("requestListPageController/tabController/button"));
            // The sent request to user 5 is cancelled after confirmation; on the approval tab,
            // user 4 is approved and then refused, each confirmed by Button1.
            TapAndLook("thumbnailPrefab(Clone)/friendRequestCancelButton");
            Assert.Contains("取り消し完了。", TapAndLook("thumbnailConfirmPopupPrefab(Clone)/Button1"));
            Assert.True(Asked("POST /api/users/@me/friends/5/cancel"));
            TapAndLook("thumbnailConfirmPopupPrefab(Clone)/Button1");

            Assert.Contains("nameText \"おとなり\"", TapAndLook("approvalListPageController/tabController/button"));
            TapAndLook("thumbnailPrefab(Clone)/friendApprovalButton");
            Assert.Contains("承認完了", TapAndLook("thumbnailConfirmPopupPrefab(Clone)/Button1"));
            TapAndLook("thumbnailConfirmPopupPrefab(Clone)/Button1");
            TapAndLook("thumbnailPrefab(Clone)/friendRefuseButton");
            Assert.Contains("拒否完了。", TapAndLook("thumbnailConfirmPopupPrefab(Clone)/Button1"));
            Assert.True(Asked("POST /api/users/@me/friends/4/approve"));
            Assert.True(Asked("POST /api/users/@me/friends/4/refuse"));
        }

        [Fact]
        public void ACancelThatTheServerRefusesSaysSoAndIsNotReportedDone()
        {
            string server = Copy("server");
            // The cancel response is rewritten to a false result with its own message; the screen
            // must show that message and not the success text.
            File.WriteAllText(Path.Combine(server, "POST", "api", "users", "@me", "friends", "5", "cancel.json"), "{\"result\":false,\"message\":\"取り消せませんでした\"}");
            OpenTheFriendsPopup(server);
            TapAndLook("requestListPageController/tabController/button");
            TapAndLook("thumbnailPrefab(Clone)/friendRequestCancelButton");
            string screen = TapAndLook("thumbnailConfirmPopupPrefab(Clone)/Button1");
            Assert.Contains("取り消せませんでした", screen);
            Assert.DoesNotContain("取り消し完了。", screen);
        }

        [Fact]
        public void TheInvitationPageOpensTheIssuersPage()
        {
            StartInTheRoom();
            // The left menu's friend button opens the invitation page, listing issuers, and the
            // line issuer opens its invite page.
            Assert.Contains("txtLabel \"line\"", TapAndLook("leftMenu/btnFriend"));
            TapAndLook("issuer:line");
            Assert.True(Asked("GET /invite/friend/line"));
        }

        [Fact]
        public void AFriendsProfileShowsTheirNameLevelAndOutfitAndTakesALike()
        {
            OpenTheFriendsPopup();
            // The friend's profile shows name and level, and its avatar image must have a texture.
            string screen = TapAndLook("friend:0/avatarThumbnailNode/AvatarThumbnail(Clone)");
            Assert.Contains("txtName \"ともだち\"", screen);
            Assert.Contains("txtLevel \"Lv.3\"", screen);
            var popup = GameObject.Find("playerProfilePopupPrefab(Clone)");
            Assert.NotNull(popup.transform.Find("imgAvatar").GetComponent<RawImage>().texture);
            // Liking sends the like for outfit 21 and hides the like button; block closes the
            // profile popup.
            TapAndLook("playerProfilePopupPrefab(Clone)/btnLike");
            Assert.True(Asked("POST /api/users/@me/outfit-album/21/like"));
            Assert.False(popup.transform.Find("btnLike").gameObject.activeSelf);
            TapAndLook("playerProfilePopupPrefab(Clone)/btnBlock");
            Assert.Null(GameObject.Find("playerProfilePopupPrefab(Clone)"));
        }

        [Fact]
        public void AFriendsProfileVisitsTheirRoomWhereTheGreetingIsSent()
        {
            OpenTheFriendsPopup();
            TapAndLook("friend:0/avatarThumbnailNode/AvatarThumbnail(Clone)");
            // Visiting moves to OtherRoom with the friend's nameplate; after coverView, tapping
            // the balloon sends the room greeting to user 2 and shows the capacity text 1/10.
            string screen = TapAndLook("playerProfilePopupPrefab(Clone)/btnVisit");
            Assert.Equal("OtherRoom", Host.ActiveScene);
            Assert.Contains("nameplate \"ともだち の部屋\"", screen);
            TapAndLook("coverView");
            screen = TapAndLook("balloonPrefab(Clone)");
            Assert.True(Asked("POST /api/users/@me/friends/2/greet/room"));
            Assert.Contains("greetingCapacityText \"1/10\"", screen);
        }

        [Fact]
        public void AFailedFriendRequestIsAnsweredWithTheErrorPopups()
        {
            OpenTheFriendsPopup();
            TapAndLook("friend:0/avatarThumbnailNode/AvatarThumbnail(Clone)");
            // The friend request to user 2 is sent and answered with the communication error
            // popup; CANCEL then shows the message that the request could not be sent.
            string screen = TapAndLook("playerProfilePopupPrefab(Clone)/btnFriendRequest");
            Assert.True(Asked("POST /api/users/@me/friends/2"));
            Assert.Contains("通信エラーが発生しました", screen);
            Assert.Contains("友だち申請を送れませんでした", TapAndLook("CANCEL"));
        }

        [Fact]
        public void GreetingsReceivedAndTheFriendsMessagesComeUpInTheRoom()
        {
            // Entering the room alone must show the friend's message and the greeting notice.
            string screen = StartInTheRoom();
            Assert.Contains("txtNormal \"ともだち\"", screen);
            Assert.Contains("txtMessage \"ともだちさんがあいさつに来てくれました", screen);
        }

        [Fact]
        public void TheActivityHistoryShowsWhatFriendsDidAndFiltersTheDonations()
        {
            OpenTheFriendsPopup();
            // The history tab posts the activities request; the donation filter sends
            // filter=donation, and only one friend's row must remain.
            string screen = TapAndLook("historyPageController/tabController/button");
            Assert.True(Asked("POST /api/users/@me/activities"));
            Assert.Contains("nameText \"ともだち\"", screen);
            Assert.Contains("nameText \"なかよし\"", screen);
            TapAndLook("narrowingHeaderPrefab(Clone)/sortButtonController/triangleButton");
            screen = TapAndLook("friendSortFunctionPrefab(Clone)/donateFilter");
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "POST /api/users/@me/activities" && r.Body.Contains("filter=donation"));
            Assert.DoesNotContain("nameText \"ともだち\"", screen);
            Assert.Contains("nameText \"なかよし\"", screen);
        }
    }
}
