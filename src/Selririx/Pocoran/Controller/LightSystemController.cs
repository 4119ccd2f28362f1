/*
 * A singleton that loads the lighting asset bundle into a name-to-sprite map once the data
 * managers are ready, and hands sprites out by name. Each frame it blends the camera background
 * toward the current colour and fades a tagged RawImage in or out. SetInfo picks that colour, and
 * any colour other than white turns the overlay on. Awake renames the GameObject to LightSystem,
 * which LightObjectController looks up by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using UniRx;
using UnityEngine;
using Selririx.Pocoran.Extension;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	[RequireComponent(typeof(CameraSizeSynchronizer))]
	[RequireComponent(typeof(Prime31.SpriteLightKit))]
	public class LightSystemController : SingletonMonoBehaviour<LightSystemController>
	{
		private const string LightRenderImageTag = "LightRenderImage";
		public const string ObjectName = "LightSystem";

		public const string AssetName = "lighting";

		static int Layer;

		public LightSwitchController lightSwitch;

		Camera camera;

		private Prime31.SpriteLightKit lightKet;
		public Prime31.SpriteLightKit LightKet
		{
			get
			{
				if (lightKet == null)
				{
					lightKet = GetComponent<Prime31.SpriteLightKit>();
				}
				return lightKet;
			}
		}

		public Dictionary<string, Sprite> SpriteSheet = new Dictionary<string, Sprite>();

		public Material defaultMaterial;
		public Material addMaterial;
		public Color color = Color.white;
		private bool isLightEnabled;

		private RawImage renderImage;
		public RawImage RenderImage => renderImage;

		/// <summary>
		/// A cached value of 0 or less counts as unset, so the lookup repeats until it yields a
		/// positive layer.
		/// </summary>
		public static int GetLayer()
		{
			if (Layer <= 0)
			{
				Layer = LayerMask.NameToLayer(ObjectName);

			}
			return Layer;
		}

		protected override void Awake()
		{
			base.Awake();

			name = ObjectName;

			// Without a tagged object, renderImage stays null and Update only blends the camera
			// colour.
			var lightRenderImageRoot = GameObject.FindWithTag(LightRenderImageTag);
			if (lightRenderImageRoot != null)
			{
				renderImage = lightRenderImageRoot.GetComponent<RawImage>();
			}
		}

		// Use this for initialization
		void Start()
		{
			camera = GetComponent<Camera>();
			StartCoroutine(Init());
		}

		IEnumerator Init()
		{
			yield return new WaitUntil(() =>
			{
				return Brains.Support.CheckDataManagersInit() && ApplicationMonoBehaviour<ServerMasterManager>.Instance.IsInit();
			});

			// A temporary object owns the load subscription. AddTo disposes the subscription when
			// obj is destroyed, and the null check skips the work if obj is already gone.
			GameObject obj = new GameObject();
			var info = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetAssetBundleInfo(AssetName);
			SingletonMonoBehaviour<AssetBundleManager>.Instance.Load(AssetName).Subscribe(_ =>
			{

				if (obj != null)
				{
					ApplicationMonoBehaviour<AssetBundleStorage>.Instance.SetMinStatus(AssetName);
					foreach (var kvp in info.GetAssets())
					{
						// Assets that are not sprites are stored as null, and repeated keys
						// overwrite earlier entries.
						SpriteSheet[kvp.Key] = kvp.Value as Sprite;
					}


					Destroy(obj);
				}
			}).AddTo(obj);
		}

			public void SetInfo(LightEffectMasterData data)
		{
			if (data == null)
			{
				color = Color.white;
			}
			else
			{
				color = data.color;
			}

			isLightEnabled = color != Color.white;
		}

		// Update is called once per frame
		void Update()
		{
			if (camera != null)
			{
				camera.backgroundColor = camera.backgroundColor.To(color, Time.deltaTime * 4);

				if (renderImage != null)
				{
					// Alpha moves by 4 per second and is clamped to 0..1. At a deltaTime of 0.1 it
					// fades in over three frames (0.4, 0.8, 1), and RGB is always reset to white.
					float alpha = renderImage.color.a;
					if (isLightEnabled)
					{
						float backAlpha = alpha + Time.deltaTime * 4;
						if (alpha < 1.0f)
						{
							renderImage.color = new Color(1, 1, 1, Math.Min(backAlpha, 1));
						}
					}
					else
					{
						float backAlpha = alpha - Time.deltaTime * 4;
						if (alpha != 0)
						{
							renderImage.color = new Color(1, 1, 1, Math.Max(backAlpha, 0));
						}
					}
				}
			}
		}

		public Camera GetCamera()
		{
			if(camera == null)
			{
				camera = GetComponent<Camera>();
			}
			return camera;
		}

		/// <summary>
		/// Returns null for unknown names and before the bundle has loaded, which
		/// LightObjectController treats as a reason to retry.
		/// </summary>
		public Sprite GetSprite(string spriteName)
		{
			if (SpriteSheet.ContainsKey(spriteName))
			{
				return SpriteSheet[spriteName];
			}
			else
			{
				return null;
			}
		}
	}


}
