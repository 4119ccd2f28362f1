/*
 * Serializable pairing of a UnityEngine.UI Button with a CellName member, so each button set up in
 * the Inspector carries an enum tag.
 */
namespace Selririx.Pocoran.Models
{
    using Selririx.Pocoran.Managers;
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    [Serializable]
    public class ConfigCell : object
    {
        public Button button;
        public CellName name;

        /// <summary>
        /// Members take implicit values from 0 in declaration order, and Unity stores enum fields
        /// as those numbers, so inserting a member shifts the stored values.
        /// </summary>
        public enum CellName
        {
            BANKBOOK,
            SERIAL_CODE,
            SOUND,
            NOTIFICATION,
            SNS_COOPERATION,
            COPYRIGHT,
            OFFICIAL,
            CHILDLOCK,
            HELP,
            GAME_DETAIL,
            OUTING_INTRO,
            ISLAND_INTRO,
            FOREST_STORE_INTRO,
            MAKEOVER_INTRO,
            CLOTHES_INTRO,
            SHOP_INTRO,
            GACHA_INTRO,
            OTHER,
            CONTACT,
        }
    }
}
