/*
 * The armory menu screen. While it is shown, the menu camera is switched to armory mode.
 * Activation also re-runs the player spawner's offline initialization and marks the child
 * ArmoryManager as initialized. The camera is looked up again whenever the cached reference is
 * null.
 */
using UnityEngine;

public class UIScreenArmory : UIScreen
{
	private Camera mainCamera;
	ArmoryManager am;

	protected override void ActionsOnActivation() {
		if (mainCamera == null) {
			mainCamera = ObjectFinder.GetCamera();
		}

		if (mainCamera != null) {
			mainCamera.GetComponent<CameraMenu>().ActivateArmoryCameraMode(true);
		}

		PlayerSpawner ps = ObjectFinder.GetPlayerSpawner();
		if (ps != null) {
			ps.ReInitializeOfflineMode();

		}
        // am is found among the children in FindComponents; the flag is set again on every
        // activation.
        am.initialized = true;
    }

	protected override void ActionsOnDeactivation() {

		if (mainCamera == null) {
			mainCamera = ObjectFinder.GetCamera();
		}
		if (mainCamera != null) {
			mainCamera.GetComponent<CameraMenu>().ActivateArmoryCameraMode(false);
		}

	}
		
	protected override void FindComponents() {
		base.FindComponents();
		mainCamera = ObjectFinder.GetCamera();
		am = GetComponentInChildren<ArmoryManager>();
    }
}
