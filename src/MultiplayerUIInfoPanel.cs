/*
 * Single-screen panel type that adds nothing beyond what UISingleScreenBase provides.
 */
using UnityEngine;

public class MultiplayerUIInfoPanel : UISingleScreenBase {

}
