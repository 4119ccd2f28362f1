/*
 * Holds one validation message for each profile field. The update succeeded only when all four
 * messages are null or empty, and `SetValidationText` copies them into the profile screen's
 * labels.
 */
namespace Selririx.Pocoran.Model {
	using Selririx.Pocoran.Controllers.Profile;
	
	[System.Serializable]
	public class ProfileUpdateResponse {
		public string name;
		public string biography;
		public string visitingMessage;
		public string hostingMessage;

		public bool IsSuccess() {
			// Any non-empty message means the update failed.
			return string.IsNullOrEmpty(name)
				&& string.IsNullOrEmpty(biography)
					&& string.IsNullOrEmpty(visitingMessage)
					&& string.IsNullOrEmpty(hostingMessage);
		}

		public void SetValidationText( OwnedProfileController profile )
		{
			profile.txtValidationName.text		= name;
			profile.txtValidationBiography.text	= biography;
			profile.txtValidationVisit.text		= visitingMessage;
			profile.txtValidationComing.text	= hostingMessage;
		}
	}
}
