/*
 * Static helpers for quality detection and scene loading. TryDetectResolution runs at most once,
 * finds the indices of the "Fastest", "Fast" and "Simple" quality levels, logs an error for each
 * one not found, then logs the screen's pixel count, the useLowRes flag and the active quality
 * level. TrySetQuality applies a level index unless it is -1. The two load helpers unload
 * unreferenced assets around Application.LoadLevel; the coroutine form waits for the unload to
 * finish first.
 */
using UnityEngine;
public class Cfg : MonoBehaviour 
{
    /// <summary>
    /// Static, so the once-only guard holds for the whole process, not per component instance.
    /// </summary>
    private static bool resDetected = false;
    public static bool useLowRes = false;
    
    public static void TryDetectResolution()
    {
        if(resDetected)
        {
            //We only check once
            return;
        }
        resDetected = true;

        //Find all quality settings
        int fastestQLevel = -1;
        int fastQLevel = -1;
        int simpleQLevel = -1;
        string[] names = QualitySettings.names;
        // The loop does not break, so if a name appears twice the last matching index wins.
        for(int i = 0; i < names.Length; i++)
        {
            if(names[i].Equals("Fastest"))
                fastestQLevel = i;
            if(names[i].Equals("Fast"))
                fastQLevel = i;
            if(names[i].Equals("Simple"))
                simpleQLevel = i;
        }
        if(fastestQLevel == -1)
            Debug.LogError("Could not find quality level fastest");
        if(fastQLevel == -1)
            Debug.LogError("Could not find quality level fast");
        if(simpleQLevel == -1)
            Debug.LogError("Could not find quality level simple");
        
        //Unknown Android device
        Debug.Log("Setting quality for unknown Android device");
        // For example, 800x480 gives 384000 pixels.
        int pixels = Screen.width*Screen.height;
        Debug.Log("Devices has "+pixels+" Pixels.");
        Debug.Log(useLowRes?"Using low resolution":"Using high resolution");
        Debug.Log("Quality setting level index: "+QualitySettings.GetQualityLevel());
    }
    
    private static void TrySetQuality(int index)
    {
        // -1 is the same not-found value the lookup loop leaves, so a missing level leaves quality
        // unchanged.
        if(index == -1)
        {
            return;
        }
        QualitySettings.SetQualityLevel(index, true);
    }

    public static void LoadLevelClean(string levelName)
    {
        /* Unload normal Texture2D etc., but not native resources! */
        Resources.UnloadUnusedAssets();
        // The first unload runs before the load is requested; the second runs after it. Neither
        // call waits for its unload to finish.
        Application.LoadLevel(levelName);
        Resources.UnloadUnusedAssets();
    }
    
    public static System.Collections.IEnumerator LoadLevelCleanHelper(string levelName)
    {
        /* Unload normal Texture2D etc., but not native resources! */
        yield return Resources.UnloadUnusedAssets();
        Application.LoadLevel(levelName);
    }
}
