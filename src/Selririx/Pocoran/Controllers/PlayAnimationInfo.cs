/*
 * Bundles a player controller, its participation entry and a mannequin-switch flag, fixed at
 * construction and exposed through read-only properties.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Controllers
{
	public class PlayAnimationInfo
	{
        OutingPlayerController player;
        ParticipationInfo participation;
        bool isSwitchManekin;

        public PlayAnimationInfo(OutingPlayerController player, ParticipationInfo participation, bool isSwitchManekin)
        {
            this.player = player;
            this.participation = participation;
            this.isSwitchManekin = isSwitchManekin;
        }
        public OutingPlayerController Player { get { return player; } }
        public ParticipationInfo Participation { get { return participation; } }
        public bool IsSwitchManekin { get { return isSwitchManekin; } }
    }
}
