/*
 * Ranks prize rarity from 1 (Normal) to 3; zero has no name.
 */
namespace Selririx.Pocoran.Models
{
	public enum PrizeRarity
	{
		Normal = 1,
		Rea = 2,
		SuperRea = 3
	}
}
