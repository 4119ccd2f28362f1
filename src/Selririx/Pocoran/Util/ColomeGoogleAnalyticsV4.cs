/*
 * Prepares the analytics tracker before its base Awake runs. It sets bundleVersion from the
 * Android package and, on staging builds, points all three platform tracking codes at
 * developmentTrackingCode and turns on verbose logging.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Managers;

using Debug = UnityEngine.Debug;
using Selririx.Pocoran.Common;

namespace Selririx.Pocoran.Util {
        public class ColomeGoogleAnalyticsV4 : GoogleAnalyticsV4 {
                public string developmentTrackingCode = "UA-00000000-0";
                protected override void Awake () {
                        try {
                                bundleVersion = ColomePluginUtil.GetBundleVersion ();
                                if (GlobalSettings.IsStaging)
                                {
                                        androidTrackingCode = developmentTrackingCode;
                                        IOSTrackingCode = developmentTrackingCode;
                                        otherTrackingCode = developmentTrackingCode;
                                        logLevel = DebugMode.VERBOSE;
                                }
                        } catch (Exception e) {
                                Debug.Log (e);
                        }
                        // This call sits outside the try, so the tracker still starts even when
                        // reading the version or the settings throws, only with the values already
                        // assigned.
                        base.Awake ();
                }
        }

}
