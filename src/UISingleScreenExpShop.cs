/*
 * A static field holds the last panel whose components were found, so ReinitializePanel can
 * refresh it from anywhere. The panel also refreshes itself each time it is activated. Experience
 * above the maximum is shown as the maximum.
 */
using UnityEngine;
using UnityEngine.UI;

// The "buy experience to the max" panel: shows level and experience, hides the offer at the max.
public class UISingleScreenExpShop : UISingleScreenBase
{
    public Text levelText;
    public Text expText;
    public GameObject buyMaxButton;

    static UISingleScreenExpShop instance;

    public static void ReinitializePanel()
    {
        if (instance != null)
        {
            instance.ShowProgress();
        }
    }

    void ShowProgress()
    {
        int maxExp = ExperienceVisualizer.GetMaxExpCount();
        // Example: 1500 experience with a maximum of 1000 shows "1000/1000" and hides the buy
        // button.
        int exp = Mathf.Min(CrystalsManager.ExperienceCount, maxExp);

        if (levelText != null)
        {
            levelText.text = ExperienceVisualizer.GetCurrentLevel().ToString();
        }
        if (expText != null)
        {
            expText.text = exp + "/" + maxExp;
        }
        if (buyMaxButton != null)
        {
            buyMaxButton.SetActive(exp < maxExp);
        }
    }

    protected override void ActionsOnActivation()
    {
        base.ActionsOnActivation();
        ShowProgress();
    }

    protected override void FindComponents()
    {
        base.FindComponents();
        // Until this runs, ReinitializePanel does nothing.
        instance = this;
    }
}
