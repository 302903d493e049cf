/*
 * Pause screen with no activation actions of its own; any pausing comes from the base class's
 * forcedTimeScale in offline mode.
 */
using UnityEngine;

public class UIScreenPause : UIScreen
{
    protected override void ActionsOnActivation() {
    }
}
