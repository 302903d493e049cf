/*
 * Raises the controls-settings event after the base activation. The event fires even when the base
 * call returned early because the panel was already active.
 */
using UnityEngine;

public class UISingleScreenControlsSettings : UISingleScreenBase
{

    public override void ActivateScreen()
    {
        base.ActivateScreen();
        EventsAgregator.ControlElementsSettingsScreenActivated();
    }
}
