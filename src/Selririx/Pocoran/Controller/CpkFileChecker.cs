using System.Collections;
using System.IO;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// cpk-saveファイルの取得バッチクラス
    /// </summary>
    public class CpkFileChecker : SingletonMonoBehaviour<CpkFileChecker>
    {

        bool isTitleChecked = false;

        CpkFileManager cpkFileManager;

        // Start is called before the first frame update
        new void Start() {
            DontDestroyOnLoad (this.gameObject);

            StartCoroutine (CpkCheck ());
        }

        /// <summary>
        /// cpkfileのダウンロード処理
        /// </summary>
        /// <returns>The check</returns>
        IEnumerator CpkCheck() {

            string[] filenames = new string[] {
                "selririx.acf",
                "SE.acb",
                "BGM.acb",
                "BGM.awb",
                "JINGLE.acb"
            };

            string fileName = "android.cpk";
#if UNITY_EDITOR || UNITY_IPHONE || UNITY_STANDALONE_OSX
            fileName = "iOS.cpk";
#endif
            Debug.Log ("[CPK] File name is " + fileName);
            this.cpkFileManager = this.gameObject.GetComponent<CpkFileManager> ();
            this.cpkFileManager.Initialize (fileName);

            this.cpkFileManager.CheckSize ();
            yield return new WaitUntil (() => {
                return this.cpkFileManager.isChecked;
            });

            Debug.Log ("[CPK] Size equals?=>" + cpkFileManager.sameSize);
            if (!this.cpkFileManager.sameSize) {

                Debug.Log ("[CPK] download cpk file => " + fileName);
                cpkFileManager.Install ();

                yield return new WaitWhile (() => {
                    return this.cpkFileManager.bindStatus == CpkFileManager.BindStatus.None;
                });

                if (this.cpkFileManager.bindStatus == CpkFileManager.BindStatus.Error) {
                    cpkFileManager.Disable ();
                    yield break;
                }

                foreach (var item in filenames) {
                    string destPath = Application.persistentDataPath + "/" + item;

                    bool resultShare = false;
                    this.cpkFileManager.ExtractFile (item, destPath, (request) => {
                        string outPath = Application.temporaryCachePath + "/" + item;
                        File.Copy (request.destinationPath, outPath, true);

                        resultShare = true;
                    });
                    yield return new WaitUntil (() => {
                        return resultShare;
                    });
                }

                // BGM, SEのキューシートを外す
                CriAtom.RemoveCueSheet ("BGM");
                CriAtom.RemoveCueSheet ("SE");
                CriAtom.RemoveCueSheet ("JINGLE");

                // ACFを登録
                string acfPath = Application.temporaryCachePath + "/selririx.acf";
                CriAtomEx.UnregisterAcf ();
                CriAtomEx.RegisterAcf (cpkFileManager.binder, acfPath);

                // キューシートを追加
                CriAtom.AddCueSheet (
                    "BGM",
                    Application.temporaryCachePath + "/BGM.acb",
                    Application.temporaryCachePath + "/BGM.awb",
                    cpkFileManager.binder
                );
                CriAtom.AddCueSheet (
                    "SE",
                    Application.temporaryCachePath + "/SE.acb",
                    null,
                    null
                );
                CriAtom.AddCueSheet (
                    "JINGLE",
                    Application.temporaryCachePath + "/JINGLE.acb",
                    null,
                    null
                );

                // 音声を再生
                PlaySound ();

                yield return null;

                cpkFileManager.Disable ();
                yield return new WaitForSeconds (5f);

                // DLしたファイルを削除
                Debug.Log ("[CPK] Delete unpacked files.");
                foreach (var item in filenames) {
                    File.Delete (Application.persistentDataPath + "/" + item);
                }
                File.Delete (Application.persistentDataPath + "/" + fileName);
            }
        }

        /// <summary>
        /// シーン内の BGM 用 SoundManager のサウンドを再生させる
        /// </summary>
        void PlaySound() {
            foreach (var item in FindObjectsOfType (typeof (SoundManager))) {
                var sm = (SoundManager)item;
                if (sm.cueSheet == SoundManager.CueSheet.BGM) {
                    sm.Play ();
                }
            }
        }
    }
}
