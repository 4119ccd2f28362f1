using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Manager;
#pragma warning disable 169
using GameObject = UnityEngine.GameObject;

namespace Selririx.Pocoran.Managers
{
	public class GlobalCanvas : Selririx.Framework.UIMonoBehaviour
	{
		private static GlobalCanvas instance;

		public static readonly string PATH = "Prefabs/Common/GlobalCanvas";
		/// <summary>
		/// Resolves lazily in this order: a GlobalCanvas already in the scene, then an instance of
		/// the prefab at PATH, then a bare GameObject whose serialized references stay unassigned.
		/// </summary>
		public static GlobalCanvas Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType(typeof(GlobalCanvas)) as GlobalCanvas;
					
					if (instance == null)
					{
						// Searching for GlobalCanvas in resources
						var OriginalGlobalCanvasObject = Resources.Load<GlobalCanvas>(PATH);
						
						if (OriginalGlobalCanvasObject != null)
						{
							// Resource was found
							instance = Instantiate(OriginalGlobalCanvasObject) as GlobalCanvas;
						}
						else
						{
							Debug.Log("GlobalCanvas is nothig");
							// There is no resource... creating a new GameObject with GlobalCanvas attached
							var type = typeof(GlobalCanvas);
							var typeName = type.Name;							
							GameObject obj = new GameObject(typeName, typeof(GlobalCanvas));
							instance = obj.GetComponent<GlobalCanvas>();
						}
					}
				}
				
				return instance;
			}
		}

		public RectTransform containerTransform;
		public RectTransform transitionTransform;
		public TouchManager touchManager;

		void Awake()
		{
			// check of multiple instance:
			// if another GlobalCanvas exists already in scene, it kills new instance
			// We don't want 2 GlobalCanvas in scene!
			if (Instance != this)
			{
				Destroy(gameObject);
				Destroy(this);
				return;
			}
		}
	}
}
