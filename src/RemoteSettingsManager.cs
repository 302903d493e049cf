/*
 * Keeps the level progression constants (starting experience count and rise speed), the app
 * version and SHLimit in step with Unity Remote Settings. Start stores default progression values
 * only if none exist, then subscribes to updates. Each update compares the remote values with the
 * stored ones. On a difference it sets a flag and keeps the old strings under the Prev keys.
 * Stored values are B64X-encrypted with CrystalsManager.ep, so every access must use that key.
 */
using UnityEngine;
using System;

public class RemoteSettingsManager : MonoBehaviour {
	public static int appVersion { get; private set; }
	public static bool versionChecked = false;

	public static int defaultAppVersion = 55; //must chagne every bl version up!!!
	public static int defaultStartExpCount = 5000;
	public static float defaultLevelRiseSpeed = 1.08f;

	public static string progrConstCountK = "ProgrConstCountK";
	public static string progrConstSpeedK = "ProgrConstSpeedK";
	public static string prevProgrConstCountK = "PrevProgrConstCountK";
	public static string prevProgrConstSpeedK = "PrevProgrConstSpeedK";
	public static string levSettingsUpdatedK = "LevSettingsUpdatedK";

	private float DefaultSHLimit = 1.4f;

	public static float SHLimit { get; private set; }

	void Start() {
		SetDefaultValues ();

		SHLimit = DefaultSHLimit;
		RemoteSettings.Updated += HandleRemoteUpdate;
	}

	void SetDefaultValues () {
		SHLimit = DefaultSHLimit;

		string s = null;
		string endS = null;
		string endS2 = null;

		appVersion = defaultAppVersion;
		defaultStartExpCount = 5000;
		defaultLevelRiseSpeed = 1.08f;

		// Existing values are left alone, so a progression received in an earlier run survives
		// restarts until the next remote update.
		if (!PlayerPrefs.HasKey (progrConstCountK)) {
			s = defaultStartExpCount.ToString();
		
			endS = Assets.Scripts.Common.B64X.Encrypt (s, CrystalsManager.ep);

			PlayerPrefs.SetString (progrConstCountK, endS);
		}
		if (!PlayerPrefs.HasKey (progrConstSpeedK)) {
			s = defaultLevelRiseSpeed.ToString();
		
			endS2 = Assets.Scripts.Common.B64X.Encrypt (s, CrystalsManager.ep);
		
			PlayerPrefs.SetString (progrConstSpeedK, endS2);
		}

		PlayerPrefs.Save ();
	}

	private void HandleRemoteUpdate() {
		SHLimit = RemoteSettings.GetFloat("SHLimit", DefaultSHLimit);
		// Remote SHLimit is clamped to the range 1.05 to 10, so a remote 20 becomes 10.
		SHLimit = Mathf.Clamp (SHLimit, 1.05f, 10f);

		int cproggressConst = 0;
		float celevelRiseSpeed = 0.0f;
		string s = null;
		string savePrevSrtingProgressConst = null;
		string savePrevSrtingRiseSpeed = null;
		
		string endS = null;
		string endS2 = null;

		appVersion = RemoteSettings.GetInt ("AppVersionAndroid", defaultAppVersion);
		
		cproggressConst = RemoteSettings.GetInt("StartLevelExpAndroid", defaultStartExpCount);
		celevelRiseSpeed = RemoteSettings.GetFloat("LevelRiseSpeedAndroid", defaultLevelRiseSpeed);
		// Clamped before it is compared or stored, so a remote 1.5 is saved as 1.29.
		celevelRiseSpeed = Mathf.Clamp (celevelRiseSpeed, 1f, 1.29f);

		int progressConst;
		float levelRiseSpeed;
		
		if (PlayerPrefs.HasKey (progrConstCountK)) {
			savePrevSrtingProgressConst = PlayerPrefs.GetString (progrConstCountK);
			s = Assets.Scripts.Common.B64X.Decrypt (savePrevSrtingProgressConst, CrystalsManager.ep);

			// A stored string that decrypts to non-numeric text falls back to the default instead
			// of throwing.
			bool b = Int32.TryParse (s, out progressConst);
			
			if (!b) {
				progressConst = defaultStartExpCount;
			}
		} else {
			progressConst = defaultStartExpCount;
		}
		
		if (PlayerPrefs.HasKey (progrConstSpeedK)) {
			savePrevSrtingRiseSpeed =  PlayerPrefs.GetString (progrConstSpeedK);
			s = Assets.Scripts.Common.B64X.Decrypt (savePrevSrtingRiseSpeed, CrystalsManager.ep);
			
			bool b = float.TryParse (s, out levelRiseSpeed);
			
			if (!b) {
				levelRiseSpeed = defaultLevelRiseSpeed;
			}
		} else {
			levelRiseSpeed = defaultLevelRiseSpeed;
		}
		
		// The flag and the Prev keys are written only on a change. For example, stored 5000 and
		// remote 6000 set LevSettingsUpdatedK to 1 and keep the old encrypted 5000 under
		// PrevProgrConstCountK.
		if (cproggressConst != progressConst || celevelRiseSpeed != levelRiseSpeed) {
			PlayerPrefs.SetInt (levSettingsUpdatedK, 1);
			PlayerPrefs.SetString (prevProgrConstCountK, savePrevSrtingProgressConst);
			PlayerPrefs.SetString (prevProgrConstSpeedK, savePrevSrtingRiseSpeed);
			PlayerPrefs.Save();
		}
		
		// The remote values are written back on every update, whether or not they changed.
		s = cproggressConst.ToString ();
		endS = Assets.Scripts.Common.B64X.Encrypt (s, CrystalsManager.ep);
		
		PlayerPrefs.SetString (progrConstCountK, endS);
		
		s = celevelRiseSpeed.ToString ();
		endS2 = Assets.Scripts.Common.B64X.Encrypt (s, CrystalsManager.ep);
		
		PlayerPrefs.SetString (progrConstSpeedK, endS2);
		PlayerPrefs.Save ();
	}
}
