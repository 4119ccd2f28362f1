/*
 * Groups a user's saved data in one RecordBase subclass. It has arrays for each kind of owned item
 * and for island, room, garden, ticket, archive, present and outfit records. Profile, status and
 * preference are single objects. The class declares only public fields and no methods, so any
 * field that is not assigned stays null.
 */
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;

public class UserDataRecord : RecordBase
{
    #region Properties
    public UserIsland[] UserIslandData;
    public UserIslandNaturalObject[] UserIslandNaturalObjectData;
    public UserRoom[] UserRoomData;
    public UserGarden[] UserGardenData;
    public OwnedGardenItem[] OwendGardenItemData;
    public OwnedGardeningItem[] OwendGardeningItemData;
    public OwnedTicket[] OwnedTicketData;
    public ItemArchive[] ItemArchiveData;
    public OwnedFlowerSeed[] OwnedFlowerSeedData;
    public OwnedAthleticItem[] OwnedAthleticItempData;
    public OwnedFlowerItem[] OwnedFlowerItemData;
    public UserProfile UserProfileData;
    public UserPresent[] UserPresentData;
    public OwnedFoodItem[] OwnedFoodItemData;
    public OwnedFashionItem[] OwnedFashionItemData;
    public OwnedInteriorItem[] OwnedInteriorItemData;
    public UserStatus UserStatusData;
    public UserPreference UserPreferenceData;
    public UserOutfitData[] UserOutfitDataData;
    #endregion
}
