/*
 * Ways a gacha roll can be paid for or run, including trial and trial-check modes.
 */
namespace Selririx.Pocoran.Models
{
    /// <summary>
    /// ガチャを回す手段
    /// </summary>
    public enum GachaRollType
    {
        Diamond,
        NormalTicket,
        NonDuplicateTicket,
        Trial,
        CheckReservedTrial,
    }
}
