/*
 * Builds a Spine skeleton object at runtime from an atlas text, a skeleton JSON text and a
 * texture. The inputs pass through a material, an atlas asset and a skeleton data asset, which
 * feed a SkeletonAnimation on a new GameObject. The static method takes its inputs as parameters
 * and does not read the instance fields.
 */
using UnityEngine;
using Spine;



public class ManekinSpineCreater : MonoBehaviour
{

	public TextAsset defaultAtlasText;
	public TextAsset defaultJsonText;
	public Texture2D defaultTexture;

	public static SkeletonAnimation CreateSpineObject(
		TextAsset defaultAtlasText,
		TextAsset defaultJsonText,
		Texture2D defaultTexture)
	{
		// マテリアル作成
		var material = new Material(Shader.Find("Sprites/Default")); // ここでシェーダーを作成する
		material.mainTexture = defaultTexture;

		// アトラス作成
		var atlasAsset = ScriptableObject.CreateInstance<AtlasAsset>();
		atlasAsset.atlasFile = defaultAtlasText;
		atlasAsset.materials = new Material[]{material};

		// スケルトンデータ作成
		var skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
		skeletonDataAsset.atlasAssets = new AtlasAsset[]{atlasAsset};
		skeletonDataAsset.skeletonJSON = defaultJsonText;
		skeletonDataAsset.fromAnimation = new string[0];
		skeletonDataAsset.toAnimation = new string[0];
		skeletonDataAsset.duration = new float[0];
		skeletonDataAsset.defaultMix = 0.2f;
		// Converts skeleton units to world units, so 100 JSON units become 1.
		skeletonDataAsset.scale = 0.01f;

		// スケルトンオブジェクト作成
		var spineObject = new GameObject("SpineObject");

		// アニメーション用コンポーネント作成
		var skeletonAnimation = spineObject.AddComponent<SkeletonAnimation>();
		// The renderer is expected to come with SkeletonAnimation.
		var mr = spineObject.GetComponent<MeshRenderer>();
		mr.sortingLayerName = "contents_high";
		mr.sortingOrder = 0;
		skeletonAnimation.skeletonDataAsset = skeletonDataAsset;
		skeletonAnimation.initialSkinName = "default";

		// Called last so the component initialises from the data asset and skin set above.
		skeletonAnimation.Reset();

		return skeletonAnimation;
	}
}
