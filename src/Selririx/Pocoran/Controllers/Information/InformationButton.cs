/*
 * Drives one expandable notice row in a news list. Every date, body text and new badge is written
 * into two parallel UI slots. The Show property opens or closes the detail image and switches both
 * arrow icons together. The campaign and update objects are kept mutually exclusive. SetInfo fills
 * the row and then always leaves it collapsed, so a caller that wants it open must set Show
 * afterwards.
 */
using UnityEngine;
using Selririx.Pocoran.Controllers.Common;
using UnityEngine.UI;
using System;

namespace Selririx.Pocoran.Controllers.Information
{
	public class InformationButton : UICommonButton
	{
		/// <summary>
		/// Plain record for one notice. InformationContainer groups these by their type before
		/// building rows.
		/// </summary>
		public class Data
		{
			public string datetime;
			public string value;
			public bool isNew;
			public Type type;

			public Data (string datetime, string value, bool isNew, Type type)
			{
				this.datetime = datetime;
				this.value = value;
				this.isNew = isNew;
				this.type = type;
			}
		}

		public enum Type
		{
			Campaign,
			Update,
			Failure,
		}

		public Image imgInfo;
		public Sprite arrowUp;
		public Sprite arrowDown;
		public Image[] imgArrows;
		public Text[] txtDates;
		public Text[] txtValues;
		public Image[] imgNews;
		public GameObject objCampaign;
		public GameObject objUpdate;

		/// <summary>
		/// Setting this toggles the detail image and keeps both arrows in step: open shows arrowUp
		/// and closed shows arrowDown. The getter reads the detail image's own active flag.
		/// </summary>
		public bool Show {
			get { return imgInfo.gameObject.activeSelf; }
			set {
				imgInfo.gameObject.SetActive (value);
				imgArrows [0].sprite = !value ? arrowDown : arrowUp;
				imgArrows [1].sprite = imgArrows [0].sprite;
			}
		}

		/// <summary>
		/// Setting this or ShowUpdate always activates one of the two objects and deactivates the
		/// other. Both are never shown together.
		/// </summary>
		public bool ShowCampaign {
			get { return objCampaign.activeSelf; }
			set {
				objCampaign.SetActive (value);
				objUpdate.SetActive (!value);
			}
		}

		public bool ShowUpdate {
			get { return objUpdate.activeSelf; }
			set {
				objCampaign.SetActive (!value);
				objUpdate.SetActive (value);
			}
		}

		public void SetInfo (Data data)
		{
			// Only Campaign maps to true, so Update and Failure entries both display the update
			// object.
			this.SetInfo (data.datetime, data.value, data.isNew, data.type == Type.Campaign);
		}

		/// <summary>
		/// txtDates, txtValues and imgNews must each hold at least two elements, because indices 0
		/// and 1 are both written.
		/// </summary>
		public void SetInfo (string datetime, string sentence, bool isNew, bool isCampaign)
		{
			txtDates [0].text = datetime;
			txtDates [1].text = datetime;
			txtValues [0].text = sentence;
			txtValues [1].text = sentence;
			imgNews [0].enabled = isNew;
			imgNews [1].enabled = isNew;

			this.ShowCampaign = isCampaign;
			// Resetting to collapsed happens after the content is written. InformationContainer
			// relies on this and sets Show again right after calling SetInfo.
			this.Show = false;
		}
	}
}
