// ===============================================
//
// UGUIに対するスライダーのクラス
//
// ===============================================

using UnityEngine;
using Selririx.Framework;

namespace Selririx.Pocoran.Controller
{
	[RequireComponent(typeof(UnityEngine.UI.Image))]
	[ExecuteInEditMode]
	public class UICustomSlider : UIMonoBehaviour {
		/// <summary>
		/// Lazily cached by Target, so the Image is fetched once per instance.
		/// </summary>
		UnityEngine.UI.Image _image;
		public UnityEngine.UI.Image Target 	{ get { if( _image == null ) _image = GetComponent<UnityEngine.UI.Image>(); return _image; } }
		
		[System.Serializable]
		public class SliderValue {
			public bool 	enable;
			public float 	min;
			public float 	max;
			public float	value;
			
			/// <summary>
			/// Clamps value to 0..1, then interpolates; min 0, max 200, value 0.25 gives 50.
			/// </summary>
			public float GetValue(){ Validate(); return min + (max - min) * value; }
			public void Validate ( ) { if( value > 1) value = 1; if( value < 0 ) value = 0; }
		}
		
		public SliderValue horizontal = null;
		public SliderValue vertical = null;
		
		public void Update()
		{
			// Runs every frame and, through ExecuteInEditMode, in the editor too, so edits show
			// without play mode.
			Refresh();
		}

		public void Refresh()
		{
			// Copies the size and overwrites only the enabled axes. Both horizontal and vertical
			// must be assigned, as each is dereferenced here.
			UnityEngine.Vector2 sizeDelta = Target.rectTransform.sizeDelta;
			if( horizontal.enable )
			{
				sizeDelta.x = horizontal.GetValue();
			}
			
			if( vertical.enable )
			{
				sizeDelta.y = vertical.GetValue();
			}
			
			Target.rectTransform.sizeDelta = sizeDelta;
		}
		
		public float HorizontalValue
		{
			get { return horizontal.value; }
			set { horizontal.value = value; horizontal.Validate(); }
		}
		
		public float VerticalValue
		{
			get { return vertical.value; }
			set { vertical.value = value; vertical.Validate(); }
		}
	}
}
