/*
 * Keeps one persistent root object that lazily builds a tips screen and a loading indicator from
 * assigned prefabs, parents them under itself and hands them out. The component properties run
 * Init on every read, so any access creates whichever child is missing, left inactive. Callers
 * then show the indicator through GetLoadingPunyu, hide it or the tips, and ask IsDisp whether
 * either is active.
 */
using Selririx.Pocoran.Controller;
using UnityEngine;

namespace Selririx.Pocoran.Manager
{
    public class PreloadManagerRoot : MonoBehaviour
    {
        public Texture2D[] tipsTexture;
        public GameObject ResTipsManager;
        public GameObject ResLoadingPunyu;

        private TipsManager _tipsManager;
        private LoadingPunyuController _punyuCtrl;

        private static PreloadManagerRoot _instance;
        public static PreloadManagerRoot Instance
        {
            get
            {
                // A scene search runs only when nothing is cached, and the prefab is loaded from
                // Resources and cloned only when that search also finds none.
                if (_instance == null &&
                    (_instance = FindObjectOfType<PreloadManagerRoot>()) == null)
                {
                    _instance = Instantiate(Resources.Load<PreloadManagerRoot>("Prefabs/Common/PreloadRoot"));
                    _instance.name = "PreloadRoot";
                }
                return _instance;
            }
        }

        public TipsManager tipsManager
        {
            get
            {
                Init();
                return _tipsManager;
            }
            set { _tipsManager = value; }
        }

        public LoadingPunyuController punyuCtrl
        {
            get
            {
                Init();
                return _punyuCtrl;
            }
            set { _punyuCtrl = value; }
        }

        void Awake()
        {
            // Keeps the root, and the children Init parents under it, alive across scene loads.
            DontDestroyOnLoad(this);
        }

        private void Init()
        {
            // Each child is built only while its field is null, so reads do no work once both
            // exist; a destroyed child compares as null in Unity and is rebuilt on the next read.
            if (_tipsManager != null && _punyuCtrl != null) { return; }

            if (_tipsManager == null)
            {
                GameObject inst = Instantiate(ResTipsManager);
                inst.transform.SetParent(this.transform, false);
                _tipsManager = inst.GetComponent<TipsManager>();
                inst.SetActive(false);
            }

            if (_punyuCtrl == null)
            {
                GameObject inst = Instantiate(ResLoadingPunyu);
                inst.transform.SetParent(this.transform, false);
                _punyuCtrl = inst.GetComponent<LoadingPunyuController>();
                _punyuCtrl.InitPunyuEffect();
                inst.SetActive(false);
            }
        }

        public bool IsDisp()
        {
            if (tipsManager != null && tipsManager.gameObject.activeSelf)
            {
                return true;
            }
            if (punyuCtrl != null && punyuCtrl.gameObject.activeSelf)
            {
                return true;
            }

            return false;
        }

        public void DisableTipsManager(bool isAnimate = false, bool isForceFinished = false)
        {
            if (tipsManager == null) { return; }

            if (!isAnimate)
            {
                InnerDisableTipsManager();
            }
            else
            {
                // With animation, the disable step runs as the callback given to HideBackground
                // instead of at once.
                tipsManager.HideBackground(true, InnerDisableTipsManager, isForceFinished);
            }
        }

        private void InnerDisableTipsManager()
        {
            if (tipsManager.gameObject.activeSelf)
            {
                // The first tips texture, or null when the array is missing or empty, is passed to
                // Disable.
                tipsManager.Disable((tipsTexture == null || tipsTexture.Length <= 0) ? null : tipsTexture[0]);
            }
            else
            {
                Debug.Log("Tips Already Disabled");
            }
        }

        public LoadingPunyuController GetLoadingPunyu()
        {
            // Reset runs only when reviving a hidden indicator; a visible one is returned
            // unchanged.
            if (punyuCtrl != null && !punyuCtrl.gameObject.activeSelf)
            {
                punyuCtrl.Reset();
                punyuCtrl.gameObject.SetActive(true);
            }

            return punyuCtrl;
        }

        public void DisableLodingPunyu()
        {
            if (punyuCtrl != null && punyuCtrl.gameObject.activeSelf)
            {
                punyuCtrl.Disable();
            }
        }
    }
}
