/*
 * Keeps one CPK archive on the device in step with its copy on the remote server and serves files
 * out of it. After Initialize fixes the local and remote paths, CheckSize binds the remote archive
 * to read its size and compares it with the size saved in the cache by the last install, setting
 * isChecked when done and sameSize on a match. Install then downloads the archive, saves that size
 * and binds the local copy; ExtractFile waits for that bind before copying an entry out. Disable
 * stops pending installs and releases the binder.
 */
using System.Collections;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Utils;
using UnityEngine;

namespace Selririx.Pocoran.Manager
{
    public class CpkFileManager : MonoBehaviour
    {
        public enum BindStatus
        {
            None,
            Ok,
            Error
        }

        private readonly string remoteUrl = GlobalSettings.CloudFrontNotSSLUrl + "/cpk/";
        /// <summary>
        /// Holds in-flight install requests so Reset can stop them; each slot is set back to null
        /// when its install coroutine ends.
        /// </summary>
        private readonly CriFsInstallRequest[] installRequest = new CriFsInstallRequest[2];
        /// <summary>
        /// Zero means nothing is bound, which is what UnbindCpk checks before unbinding.
        /// </summary>
        private uint bindId;
        private string localCpkPath;
        private string remoteCpkPath;
        private byte[] fileInCpk;
        private string CpkFileName;
        private string remoteSizeToSave;

        [HideInInspector] public bool isChecked;

        [HideInInspector] public bool sameSize;

        [HideInInspector] public BindStatus bindStatus;
        [HideInInspector] public CriFsBinder binder;
        private bool isLoaded;

        /// <summary>
        /// Must run before any other method, since it creates the binder and builds both paths from
        /// the file name.
        /// </summary>
        public void Initialize(string cpkFileName)
        {
            binder = new CriFsBinder();
            CpkFileName = cpkFileName;
            localCpkPath = System.IO.Path.Combine(CriWare.installTargetPath, cpkFileName);
            remoteCpkPath = System.IO.Path.Combine(remoteUrl, cpkFileName);
        }

        public void CheckSize()
        {
            StartCoroutine(Check());
        }

        private IEnumerator Check()
        {
            var request = CriFsUtility.BindFile(binder, remoteCpkPath);
            yield return request.WaitForDone(this);

            // A failed bind still ends the check, with sameSize true, the same result as a
            // matching size.
            if (request.error != null)
            {
                Debug.LogError("[CPK] Error=>" + request.error);
                isChecked = true;
                sameSize = true;
                yield break;
            }

            var remoteSize = binder.GetFileSize(request.path);
            // A size of -1 from the binder is handled the same way as a bind error.
            if (remoteSize == -1)
            {
                isChecked = true;
                sameSize = true;
                yield break;
            }

            Debug.Log("[CPK] Remote Size=>" + remoteSize);

            var sRemoteSize = remoteSize.ToString();
            var key = PersistenceUtility.GetAbsoluteCachePath() + "/" + "cpkFileSize";

            // 端末に保存されているCPKファイルが最新版かどうかをファイルサイズで判定
            if (PersistenceUtility.EsExist(key))
            {
                var oldsize = PersistenceUtility.ESRead<string>(key);
                if (remoteSize.ToString().Equals(oldsize))
                    sameSize = true;
            }
            else
            {
                sameSize = false;
            }

            // Kept for Install, which writes it after a successful download, so the next check
            // compares against the size that was actually installed; if no check succeeded it
            // stays null and nothing is written.
            remoteSizeToSave = remoteSize.ToString();
            isChecked = true;
            yield break;
        }

        public void Install()
        {
            StartCoroutine(Install(remoteCpkPath, localCpkPath, 0));
        }

        private IEnumerator Install(string srcPath, string installPath, int requestIndex)
        {
            // With a null binder the source path is read directly, here the remote URL.
            installRequest[requestIndex] = CriFsUtility.Install(null, srcPath, installPath);
            yield return installRequest[requestIndex].WaitForDone(this);

            if (installRequest[requestIndex].error == null)
            {
                // 保存されているファイルサイズが同じでも、更新しても問題ない
                if (remoteSizeToSave != null)
                    PersistenceUtility.ESWrite(remoteSizeToSave, PersistenceUtility.GetAbsoluteCachePath() + "/" + "cpkFileSize");
                // Any earlier bind is released first, so the new bind id replaces it instead of
                // leaving the old one bound.
                UnbindCpk();
                var request = CriFsUtility.BindCpk(binder, localCpkPath);
                yield return request.WaitForDone(this);

                if (request.error == null)
                {
                    bindId = request.bindId;
                    bindStatus = BindStatus.Ok;
                }
            }
            else
            {
                bindStatus = BindStatus.Error;
            }

            installRequest[requestIndex] = null;
        }

        public void ExtractFile(string pathInCpk, string toPath, System.Action<CriFsInstallRequest> onComplete)
        {
            StartCoroutine(Extract(pathInCpk, toPath, onComplete));
        }

        private IEnumerator Extract(string pathInCpk, string toPath, System.Action<CriFsInstallRequest> onComplete)
        {
            // Blocks until Install has bound the local archive, because the entry path is read
            // through that binder.
            yield return new WaitUntil(() => bindStatus == BindStatus.Ok);
            yield return new WaitForSeconds(5);
            var request = CriFsUtility.Install(binder, pathInCpk, toPath);
            yield return request.WaitForDone(this);
            onComplete(request);
        }
        
        public void Disable()
        {
            // Running installs are stopped and the archive unbound before the binder is disposed,
            // since the bind belongs to that binder.
            Reset();
            UnbindCpk();
            binder.Dispose();
            binder = null;
            fileInCpk = null;
            CpkFileName = null;
        }
        
        private void Reset()
        {
            foreach (var request in installRequest)
            {
                request?.Stop();
            }
            UnbindCpk();
        }

        private void UnbindCpk()
        {
            if (bindId > 0)
            {
                CriFsBinder.Unbind(bindId);
                bindId = 0;
            }
        }
    }
}
