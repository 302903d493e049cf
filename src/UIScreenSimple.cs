/*
 * A UIScreen whose overrides only call the base class, so it behaves exactly like the base screen.
 */
using UnityEngine;

public class UIScreenSimple : UIScreen
{
	protected override void FindComponents() {
		base.FindComponents();
	}

	protected override void ActionsOnActivation() {
		base.ActionsOnActivation();
	}

	protected override void ActionsOnDeactivation() {
		base.ActionsOnDeactivation();
	}
}
