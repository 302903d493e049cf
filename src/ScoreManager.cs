using UnityEngine.SceneManagement;

// Score the local player earned in the current level; every scene load starts again from 0.
public static class ScoreManager
{
    static int score;

    static ScoreManager()
    {
        SceneManager.sceneLoaded += delegate { score = 0; };
    }

    public static void ChangeScore(int change)
    {
        score += change;
    }
}
