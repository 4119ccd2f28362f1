/*
 * Runs the item edit panel. Initialize binds the place, cancel, bag, rotate and shinka buttons to
 * the caller's callbacks and binds the mode button to OnModeChange. OnChangeItem resets the mode
 * and arrow for a newly selected item, and OnModeChange cycles the mode and moves the edit arrow.
 * OnChangeItem computes the up-down arrow position that OnModeChange later applies, so it should
 * run for the selected item before the mode button is pressed. Alert plays an alert animation
 * whose instance is created on first use.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Selririx.Framework;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controllers
{
	public class GridItemEditPanel : UIMonoBehaviour
	{
		public Button placeButton, cancelButton, bagButton, rotateButton, shinkaButton, modeButton;
		public Image editArrow;

		public Selririx.Pocoran.Controller.NaviComponent naviEvolution;
		public Selririx.Pocoran.Controller.NaviComponent naviPlace;

		public enum ModeKind
		{
			Cross,
			Slide,
			Updown
		}
		/// <summary>
		/// new ModeKind() is the enum's zero value, Cross.
		/// </summary>
		private ModeKind currentMode = new ModeKind();
		public ModeKind CurrentMode {
			get {
				return currentMode;
			}
			set {
				currentMode = value;
			}
		}

		/// <summary>
		/// OnChangeItem fills this in from the selected item's footprint; before that it stays at
		/// (0,0).
		/// </summary>
		Vector2 upDownArrowLocalPosition;
		Vector2 slideArrowLocalPosition = new Vector2 (0f, 0.12f);
		Quaternion slideArrowQuaternion = new Quaternion (0f, 0f, 0f, 1f);
		Quaternion upDownArrowQuaternion = new Quaternion (0f, 0f, 1f, 1f);

		public Material grayScale;

		public Sprite upDownModeButtonSprite, slideModeButtonSprite;

		public GameObject alertMessagePrefab;
		GameObject alertInstance;

		Selririx.Pocoran.Model.ItemTerritoryModel territory;

		public void Initialize(Action placeAction, Action cancelAction, Action bagAction, Action rotateAction, Action shinkaAction){
			
			// Clearing each button first means a repeated Initialize replaces the callbacks rather
			// than adding a second set.
			placeButton.onClick.RemoveAllListeners ();
			placeButton.onClick.AddListener (() => 
			{
				placeAction();
			} );

			cancelButton.onClick.RemoveAllListeners ();
			cancelButton.onClick.AddListener (() => 
			{
				cancelAction();
			} );

			bagButton.onClick.RemoveAllListeners ();
			bagButton.onClick.AddListener (() => 
			{
				bagAction();
			});

			rotateButton.onClick.RemoveAllListeners ();
			rotateButton.onClick.AddListener (() => 
			{
				rotateAction();
			} );

			shinkaButton.onClick.RemoveAllListeners ();
			shinkaButton.onClick.AddListener (() => {
				shinkaAction();
			});

			modeButton.onClick.RemoveAllListeners ();
			modeButton.onClick.AddListener (() => {
				OnModeChange ();
			});
		}

		/// <summary>
		/// 配置不能だった際に、編集パネルのボタン周辺にアラートを表示します。
		/// </summary>
		public void Alert(){
			
			// アニメーションを表示する
			if (alertInstance == null) {
				// The alert object is created once and reused, so later alerts only replay its
				// animation.
				alertInstance = GameObject.Instantiate (alertMessagePrefab);
			}
			alertInstance.GetComponentInChildren<Animation> ().Play ();
		}

		public void OnModeChange(){
			// Cross leads only to Updown, which also shows the arrow. After that the mode
			// alternates between Updown and Slide, so Cross is reached again only through
			// OnChangeItem.
			switch (currentMode) {
			case ModeKind.Cross:
				currentMode = ModeKind.Updown;
				modeButton.image.sprite = upDownModeButtonSprite;
				editArrow.enabled = true;
				editArrow.transform.localRotation = upDownArrowQuaternion;
				editArrow.transform.localPosition = upDownArrowLocalPosition;
				break;
			case ModeKind.Updown:
				currentMode = ModeKind.Slide;
				modeButton.image.sprite = slideModeButtonSprite;
				editArrow.transform.localRotation = slideArrowQuaternion;
				editArrow.transform.localPosition = slideArrowLocalPosition;
				break;
			case ModeKind.Slide:
				currentMode = ModeKind.Updown;
				modeButton.image.sprite = upDownModeButtonSprite;
				editArrow.transform.localRotation = upDownArrowQuaternion;
				editArrow.transform.localPosition = upDownArrowLocalPosition;
				break;
			}
		}

		public void OnChangeItem(GridItemController selectedItem){
			var master = selectedItem.MasterData;
			territory = master.territoryModel;
			currentMode = ModeKind.Cross;
			//変形ボタン表示変更
			modeButton.image.sprite = upDownModeButtonSprite;
			//配置可能な矢印表示変更
			editArrow.enabled = false;
			//タイプによって表示パターン調整(Wall等はSlideのみのため配置ポイント変更をさせない)
			if(master.IsWallItem () || master.IsFloorItem()){
				modeButton.enabled = false;
			}else{
				modeButton.enabled = true;
			}
			// Offsets the slide arrow position by the territory's width halved plus one, times
			// IsometricUtil.Width, and its depth halved plus one, times IsometricUtil.Depth.
			upDownArrowLocalPosition = new Vector2 (slideArrowLocalPosition.x + (territory.width / 2 + 1) * IsometricUtil.Width, slideArrowLocalPosition.y + (territory.depth / 2 + 1) * IsometricUtil.Depth);
		}
	}
}
