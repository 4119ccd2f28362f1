namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// コーデのいいね状態 (APIの outfitLikeStatus の値)
	/// </summary>
	public enum LikeStatus
	{
		/// <summary>コーデの履歴がない</summary>
		undefined,
		/// <summary>いいねしていない</summary>
		none,
		/// <summary>いいね済み</summary>
		liked,
	}
}
