/*
 * Fetches the same first-signature hash as DamageChecker, whatever its names suggest. It then
 * tests that hash against a target that moves with a request id and SceneLoader.networkIdConst.
 */
using UnityEngine;
using System;

public class PingChecker : MonoBehaviour {
    /// <summary>
    /// Follows the same Java bridge path as DamageChecker.GetSignatureHash. Exceptions are logged
    /// and give 0, and so does an empty signature list.
    /// </summary>
    public static int GetNetworkPing ()  {
        try {
            using (var unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var currentActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity"))
            using (var packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager")) {
                string appPackageName = currentActivity.Call<string>("getPackageName");
                int GET_SIGNATURES = packageManager.GetStatic<int>("GET_SIGNATURES");
                using (var packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", appPackageName, GET_SIGNATURES)) {
                    AndroidJavaObject[] signatures = packageInfo.Get<AndroidJavaObject[]>("signatures");
                    if (signatures != null && signatures.Length > 0) {
                        int hashCode = signatures [0].Call<int> ("hashCode");
                        return hashCode;
                    }
                }
            }
        } catch (Exception ex) {
            Debug.Log(ex);
            return 0;
        }
        return 0;
    }

    /// <summary>
    /// The result of TryParse is ignored, so an id that fails to parse leaves iRequestId at 0 and
    /// the target becomes 1978484505 + networkIdConst. An id of "7" adds 7. Under the default
    /// unchecked arithmetic, the int sum wraps rather than throws.
    /// </summary>
    public static bool CheckPing (string _requestId) {
        int iRequestId;
        Int32.TryParse(_requestId, out iRequestId);
        if (GetNetworkPing() == 1978484505 + iRequestId + SceneLoader.networkIdConst) {
            return true;
        } else {
            return false;
        }
    }
}
