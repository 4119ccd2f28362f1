/*
 * Displays one coordinate row. The avatar part is created from a prefab on the first Bind and
 * reused afterwards, while the UI part is a serialized reference that may be absent. Model reads
 * from the avatar part, so it is null until Bind has run once.
 */
using Selririx.Pocoran.Model;
using UnityEngine;

namespace Selririx.Pocoran.Controller.Coordinate
{
    /// <summary>
    /// コーデ一覧の1行. アバター画像・タイトルの部品とボタン類の部品を置いて表示する
    /// </summary>
    public class CoordinateListItem : MonoBehaviour
    {
        [SerializeField]
        private CoordinateListItemAvatarPart avatarPartPrefab;

        [SerializeField]
        private CoordinateListItemUIPart uiPart;

        private CoordinateListItemAvatarPart avatarPart;

        public CoordinateListItemAvatarPart AvatarPart { get { return avatarPart; } }

        public CoordinateListItemUIPart UIPart { get { return uiPart; } }

        public CoordinateModel Model { get { return avatarPart != null ? avatarPart.Model : null; } }

        public virtual void Bind(bool isHostUser, CoordinateModel model, Transform parent)
        {
            // Only the first call creates the part and uses parent; later calls rebind the same
            // instance and ignore parent.
            if (avatarPart == null)
            {
                avatarPart = Instantiate(avatarPartPrefab);
                avatarPart.transform.SetParent(parent, false);
            }
            avatarPart.Bind(isHostUser, model);
            // The UI part is optional, so a row can show only the avatar part.
            if (uiPart != null)
            {
                uiPart.Bind(isHostUser, model);
            }
        }
    }
}
