/*
 * Runs first at startup. It creates the shared common objects and turns logging on only in
 * staging. Start then loads Title with createdManekin set to false, and the load's condition holds
 * only when this object's PlayMaker FSM reports idle.
 */
using UnityEngine;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Brain
{
	/// <summary>
	/// 起動時専用脳みそ
	/// </summary>
	public class SplashScreenBrain : MonoBehaviour
	{
        #region private members.

	    private PlayMakerFSM fsm;

        #endregion

		private void Awake()
		{
		    // このスクリプトが、SplashScreen起動時最初に処理される部分なので
		    // ここで共通オブジェクトを生成する
            CommonObjectManager common = CommonObjectManager.Instance;

		    fsm = GetComponent<PlayMakerFSM>();
			
			// ステージング環境はLog有効
			if (GlobalSettings.IsStaging == true)
			{
				Debug.logger.logEnabled = true;
			}
			// それ以外は無効
			else
			{
				Debug.logger.logEnabled = false;
			}
		}

		// Use this for initialization
		private void Start()
		{
            Dictionary<string, object> param = new Dictionary<string, object>();
            param["createdManekin"] = false;
            // Awake has already assigned fsm when Start runs, so the condition can read it.
            SceneManager.Instance.Load(SceneManager.SceneName.Title, param, SceneManager.SceneAnimation.None, (float progress) =>
            {
                return fsm.IsIdle();
            });
		}
	}
}
