/*
 * Draws the growth stage of a planted flower: a sapling or leaves sprite, or, for bloom, a
 * separate animated flower sprite plus a particle effect created from prefabs. SetStatus sorts the
 * sprite by its isometric grid position and picks the visuals for the stage. It then offsets the
 * object by a height chosen from the bloom sprite's texture width and the stage. SetSortingOrder
 * later sends the order to whichever renderer is visible.
 */
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class Seed : CustomMonoBehaviour
	{
		private const string SAPLING = "sapling";
		private const string LEAVES = "leaves";
		private const string BLOOM = "bloom";

		/// <summary>
		/// Known bloom texture widths in pixels; GetSize returns the width, and these values select
		/// positions and offsets.
		/// </summary>
		private const int SIZE_S = 96;
		private const int SIZE_M = 128;
		private const int SIZE_L = 160;

		public SpriteRenderer sr;
		public Sprite spriteSapling;
		public Sprite spriteLevaes;
		public Sprite spriteBloom;
		public GameObject prefabBloomFlowerTexture;
		public GameObject prefabBloomFlowerTexture2;
		public GameObject prefabBloomFlower;

		public ObservableRendererTrigger flowerTrigger; // 花壇から花にフリック

		/// <summary>
		/// One of the three stage names, or any other string, which makes SetStatus clear the
		/// display.
		/// </summary>
		private string status;
		private GameObject bloomFlowerTexture;
		private GameObject bloomFlower;

		/// <summary>
		/// 成長段階表示状態
		/// </summary>
		/// <param name="status"></param>
		public void SetStatus(string status)
		{
			this.sr.gameObject.SetActive(true);

			Bounds bounds = this.sr.bounds;
			// Takes the bottom centre of the sprite's bounds as its ground point.
			Vector3 position = new Vector2 (bounds.center.x, bounds.center.y - (bounds.size.y / 2));
			IsometricPosition isometricPosition = IsometricUtil.WorldToIsometricPoint (position, 0);

			FieldRange range = GridManager.Instance.FieldRange;
			// Objects further along the grid get a lower order and are drawn underneath; for
			// example, x = 2, y = 3, z = 0 and a field height of 10 give -(5 * 10 - 0) = -50.
			int layer = -((isometricPosition.x + isometricPosition.y) * range.height - isometricPosition.z * (range.MaxX + range.MaxY));

			if (this.sr != null) {
				this.sr.sortingOrder = layer;
			}

			this.status = status;
			switch (status) {
			case SAPLING:
				{
					this.sr.sprite = this.spriteSapling;
					this.sr.sortingLayerName = "contents_high";
					break;
				}
			case LEAVES:
				{
					this.sr.sprite = this.spriteLevaes;
					this.sr.sortingLayerName = "contents_high";
					break;
				}
			case BLOOM:
				{
					// Bloom replaces the stage sprite: earlier bloom objects are removed and the
					// sprite renderer is hidden.
					this.Clear ();

					this.sr.gameObject.SetActive (false);
					this.bloomFlowerTexture = (GameObject)Instantiate (this.prefabBloomFlowerTexture, this.transform.position, Quaternion.identity);
					SpriteRenderer bloomFlowerTextureSpriteRenderer = this.bloomFlowerTexture.GetComponentInChildren<SpriteRenderer>();
					// Medium and large textures lift the flower sprite to y 0.28; small and
					// unknown widths keep the prefab's position.
					switch (this.GetSize()) {
					case SIZE_S:
						break;
					case SIZE_M:
						bloomFlowerTextureSpriteRenderer.transform.localPosition = new Vector3(0f, 0.28f);
						break;
					case SIZE_L:
						bloomFlowerTextureSpriteRenderer.transform.localPosition = new Vector3(0f, 0.28f);
						break;
					}
					bloomFlowerTextureSpriteRenderer.sprite = this.spriteBloom;
					bloomFlowerTextureSpriteRenderer.sortingLayerName = "contents_high";
					// ReadyScene のスワイプを妨げないように、 Raycast を Ignore する。

					bloomFlowerTextureSpriteRenderer.gameObject.layer = LayerMask.NameToLayer ("Ignore Raycast");
					// Replaces flowerTrigger with a trigger on the new flower renderer.
					this.flowerTrigger = bloomFlowerTextureSpriteRenderer.gameObject.AddComponent<ObservableRendererTrigger>();

					// Parented to this object, so the bloom visuals follow it and are destroyed
					// with it.
					this.bloomFlowerTexture.transform.SetParent (this.gameObject.transform);
					this.bloomFlowerTexture.GetComponent<Animation> ().Play ();

					this.bloomFlower = (GameObject)Instantiate (this.prefabBloomFlower, this.transform.position, Quaternion.identity);
					this.bloomFlower.transform.SetParent (this.gameObject.transform);
					this.bloomFlower.GetComponentInChildren<ParticleSystem> ().Play ();
					break;
				}
			default:
				{
					// An unknown status clears both bloom visuals and the sprite, so nothing is
					// shown.
					this.Clear ();
					break;
				}
			}
			// Applied after every status using the new status; a 128-wide texture in the leaves
			// stage gives (0, 0.65, 0).
			this.gameObject.transform.localPosition = this.GetOffset ();
		}

		public void SetSortingOrder(int order) {
			// In bloom the stage sprite is hidden, so the order goes to the bloom texture's
			// renderer instead.
			if (this.status == BLOOM) {
				this.bloomFlowerTexture.GetComponentInChildren<SpriteRenderer>().sortingOrder = order;
			} else {
				this.sr.sortingOrder = order;
			}
		}

		/// <summary>
		/// 表示クリア
		/// </summary>
		private void Clear()
		{
			if (this.bloomFlower != null) {
				GameObject.Destroy(this.bloomFlower);
			}
			if (this.bloomFlowerTexture != null) {
				GameObject.Destroy(this.bloomFlowerTexture);
			}
			this.sr.gameObject.SetActive(false);
		}

		/// <summary>
		/// 幅のサイズ取得
		/// </summary>
		/// <returns></returns>
		private int GetSize()
		{
			// Every stage is sized by the bloom sprite's texture width, even sapling and leaves.
			return this.spriteBloom.texture.width;
		}

		/// <summary>
		/// オフセット取得
		/// </summary>
		/// <returns></returns>
		private Vector3 GetOffset()
		{
			int size = this.GetSize();
			// Widths other than 96, 128 and 160, and statuses other than the three stages, leave
			// the offset at zero.
			Vector3 offset = Vector3.zero;
			switch (size){
				case SIZE_S:
				{
					if (status == SAPLING){
						offset = new Vector3(0, 0.5f);
					}
					else if (status == LEAVES){
						offset = new Vector3(0, 0.5f);
					}
					else if (status == BLOOM){
						offset = new Vector3(0, 0.3f);
					}
					break;
				}
				case SIZE_M:
				{
					if (status == SAPLING){
						offset = new Vector3(0, 0.65f);
					}
					else if (status == LEAVES){
						offset = new Vector3(0, 0.65f);
					}
					else if (status == BLOOM){
						offset = new Vector3(0, 0.4f);
					}
					break;
				}
				case SIZE_L:
				{
					if (status == SAPLING){
						offset = new Vector3(0, 0.8f);
					}
					else if (status == LEAVES){
						offset = new Vector3(0, 0.8f);
					}
					else if (status == BLOOM){
						offset = new Vector3(0, 0.55f);
					}
					break;
				}
			}
			return offset;
		}
	}
}
