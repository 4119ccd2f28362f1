/*
 * Shows how much of the greeting and watering rewards the player has collected today against their
 * limits. Check fetches the counts from the server and then calls Refresh. AddGreeting and
 * AddWatering raise the local counts right after an action without asking the server again, and
 * each one redraws the text. Refresh reads both greeting and watering, so it needs a completed
 * Check first.
 */
namespace Selririx.Pocoran.Controllers.Common
{
    using Selririx.Framework;
    using Selririx.Pocoran.Dao;
    using UnityEngine;
    using UnityEngine.UI;

    public class ResourceGainCapacityMenu : UIMonoBehaviour
    {
        public UICommonButton greetingButton;
        public UICommonButton donateButton;
        public UICommonButton wateringButton;

        public Text greetingCapacityText;
        public Text wateringCapacityText;

        [HideInInspector]
        public Selririx.Pocoran.Model.ResourceGain greeting;
        [HideInInspector]
        public Selririx.Pocoran.Model.ResourceGain watering;

        public void Check()
        {
            var dao = new ResourceGainStatusDao();
            dao.Request((Selririx.Pocoran.Model.ResourceGainStatusResponse response) => {
                greeting = response.greeting;
                watering = response.watering;
                Refresh();
            });
        }

        public void Refresh()
        {
            greetingCapacityText.text = FormatDisplay(greeting);
            wateringCapacityText.text = FormatDisplay(watering);
        }

        public void AddGreeting(bool isFriend)
        {
            // A count goes up only while its own side, friend or other, is below its limit; once
            // that limit is reached the call just redraws the text.
            if (isFriend && greeting.IsLimitToFriend == false)
            {
                greeting.obtainedToFriend++;
            }
            else if (isFriend == false && greeting.IsLimitToOther == false)
            {
                greeting.obtainedToOther++;
            }

            Refresh();
        }

        public void AddWatering(bool isFriend)
        {
            if (isFriend && watering.IsLimitToFriend == false)
            {
                watering.obtainedToFriend++;
            }
            else if (isFriend == false && watering.IsLimitToOther == false)
            {
                watering.obtainedToOther++;
            }

            Refresh();
        }

        // 表示フォーマット
        private string FormatDisplay(Selririx.Pocoran.Model.ResourceGain gain) 
        {
            // Friend and other counts are summed. For example, 3 for friends and 2 for others,
            // with limits of 5 each, display as "5/10".
            return string.Format("{0}/{1}", gain.obtainedToFriend + gain.obtainedToOther, gain.maxToFriend + gain.maxToOther);
            // 個別上限の明示は不要とのことで、合算値で表示する
        }
    }
}
