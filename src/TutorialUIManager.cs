using UnityEngine;

// The tutorial's pages (its children unless assigned): ShowTutorial starts at the first page,
// NextPage (the page's button) moves on.
public class TutorialUIManager : MonoBehaviour
{
    public GameObject[] tutorialPages;

    private int currentPage;

    public void ShowTutorial()
    {
        if (tutorialPages == null || tutorialPages.Length == 0)
        {
            tutorialPages = new GameObject[transform.childCount];
            for (int i = 0; i < tutorialPages.Length; i++)
            {
                tutorialPages[i] = transform.GetChild(i).gameObject;
            }
        }
        currentPage = 0;
        ShowPage();
    }

    public void NextPage()
    {
        if (currentPage < tutorialPages.Length - 1)
        {
            currentPage++;
            ShowPage();
        }
    }

    void ShowPage()
    {
        for (int i = 0; i < tutorialPages.Length; i++)
        {
            tutorialPages[i].SetActive(i == currentPage);
        }
    }
}
