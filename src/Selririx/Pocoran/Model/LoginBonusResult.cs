/*
 * Describes one login bonus campaign: its kind as text, active period, items and the ordering of
 * the item received. The Is properties parse kind case-insensitively into Kind and give false when
 * it does not parse. GetLoginBonusBundleId maps the kind and either the id or the date to the
 * asset bundle id of the background image.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Utils;
using MiniJSON;

namespace Selririx.Pocoran.Model
{
    [Serializable]
    public class LoginBonusResult
    {
        public enum Kind
        {
            Normal,
            Event,
            Beginner,
            Weekly
        }

        /// <summary>
        /// Filled with id for event bonuses, so id 12 gives "loginbonus_12_back_png".
        /// </summary>
        private const string EventBackgroundBundleIdFormat = "loginbonus_{0}_back_png";
        private const string BackgroundBundleId = "loginbonus_back";

        public long id;
        /// <summary>
        /// Defaults to empty, which Enum.Parse rejects, so every Is property returns false until a
        /// kind is set.
        /// </summary>
        public string kind = string.Empty;
        public DateTime startAt;
        public DateTime endAt;
        public List<LoginBonusItem> loginBonusItems;
        public int getItemOrdering;
        public DateTime datetime;

        public bool IsEvent
        {
            get
            {
                try
                {
                    // The ignoreCase argument makes "event", "Event" and "EVENT" all match
                    // Kind.Event.
                    return (Kind)Enum.Parse(typeof(Kind), kind, true) == Kind.Event;
                }
                catch
                {
                    return false;
                }
            }
        }

        public bool IsBeginner
        {
            get
            {
                try
                {
                    return (Kind)Enum.Parse(typeof(Kind), kind, true) == Kind.Beginner;
                }
                catch
                {
                    return false;
                }
            }
        }

        public bool IsWeekly
        {
            get
            {
                try
                {
                    return (Kind)Enum.Parse(typeof(Kind), kind, true) == Kind.Weekly;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Unlike the Is properties, this parses kind without a catch, so an empty or unknown kind
        /// throws out of the method.
        /// </summary>
        public string GetLoginBonusBundleId()
        {
            Kind kind = (Kind)Enum.Parse(typeof(Kind), this.kind, true);
            switch (kind)
            {
                case Kind.Event:
                    return string.Format(EventBackgroundBundleIdFormat, id);
                case Kind.Beginner:
                    return "loginbonus_back_welcome_png";
                case Kind.Weekly:
                    return "loginbonus_back_weekly_png";
                case Kind.Normal:
                    // Normal bonuses alternate by the month of datetime: February gives the even
                    // image and March the odd one.
                    return datetime.Month % 2 == 0 ? "loginbonus_back_even_png" : "loginbonus_back_odd_png";
            }

            // Reached when kind is numeric text, such as "7", which Enum.Parse turns into a Kind
            // value that matches no case.
            return string.Empty;
        }
    }
}
