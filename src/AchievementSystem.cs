/*
 * Holds achievement records keyed by id and opens the overview screen that displays them. Callers
 * load records through SetupData, which also stores the close callback, or through
 * SetupWithDummyData. Later calls to updateAchievementData replace any record whose id matches.
 * ShowAchievementOverview builds the view once and attaches it to the root window, and the view
 * then reads the count and each record by position back from this class. Clicking the header close
 * button runs the stored callback.
 */
using System.Collections.Generic;
using UnityEngine;
using ui;

/// <summary>
/// One achievement as shown in a row. A percentComplete of 100 or more marks it done and selects
/// post_desc over pre_desc.
/// </summary>
public class AchievementData
{
    public string id = "";
    public string name = "";
    public string pre_desc = "";
    public string post_desc = "";
    public string icon = "";
    public string background = "";
    public float percentComplete = 0.0f;
    public bool showAwards = true;
    public string extraInfo = "";
    public bool hidden = false;
    public int award = 0;
}

public class AchievementSystem
{
    public delegate void Delegate();
    /// <summary>
    /// Set by SetupData. While it is null, close clicks do nothing.
    /// </summary>
    Delegate closeButtonClickedDelegate;
    /// <summary>
    /// Keyed by AchievementData.id. The overview reaches entries by their position in the key
    /// enumeration.
    /// </summary>
    Dictionary<string, AchievementData> achievementMap = new Dictionary<string, AchievementData>();
    /// <summary>
    /// Non-null once CreateAchievementView has run, and that is what stops a second view being
    /// built.
    /// </summary>
    public AchievementOverview achievementOverview;

    public AchievementSystem()
    {
    }
    
    public void updateAchievementData(AchievementData[] achievementsToBeUpdated)
    {
        // A record whose id is already present replaces the stored one, so within one array the
        // last duplicate wins. The array and each id must be non-null, because Dictionary rejects
        // null keys.
        foreach (AchievementData newUserData in achievementsToBeUpdated)
        { 
            achievementMap[newUserData.id] = newUserData;
        }
    }
    
    public void SetupData(Delegate onCloseButtonClicked, AchievementData[] data)
    {
        this.closeButtonClickedDelegate = onCloseButtonClicked;
        updateAchievementData(data);
    }

    /// <summary>
    /// Loads ten sample records with ids "1" to "10". Ids "6" and "8" are at 100 percent and so
    /// show post_desc, ids "2" and "5" are partly done, and the rest are at zero.
    /// </summary>
    public void SetupWithDummyData(Delegate onCloseButtonClicked)
    {
        AchievementData data = null;
        List<AchievementData> list = new List<AchievementData>();
        data = new AchievementData();
        data.id = "1";
        data.name = "poker1";
        data.pre_desc = "poke 3 times";
        data.post_desc = "did poke 3 times";
        data.background = "shop_cell_mid.png";
        data.icon = "shop_button_zoin_overlay.png";
        data.award = 100;
        list.Add(data);
        
        data = new AchievementData();
        data.id = "2";
        data.name = "poker2 blah";
        data.pre_desc = "poke 3 times";
        data.post_desc = "did poke 3 times";
        data.background = "shop_cell_mid.png";
        data.icon = "shop_button_zoin_overlay.png";
        data.percentComplete = 5.0f;
        data.award = 100;
        list.Add(data);

        data = new AchievementData();
        data.id = "3";
        data.name = "poker3";
        data.pre_desc = "poke 3 times";
        data.post_desc = "did poke 3 times";
        data.background = "shop_cell_mid.png";
        data.icon = "shop_button_zoin_overlay.png";
        data.award = 20;
        list.Add(data);

        data = new AchievementData();
        data.id = "4";
        data.name = "poker4";
        data.pre_desc = "poke 3 times";
        data.post_desc = "did poke 3 times";
        data.background = "shop_cell_mid.png";
        data.icon = "shop_button_zoin_overlay.png";
        data.award = 100;
        list.Add(data);
        
        data = new AchievementData();
        data.id = "5";
        data.name = "poker5";
        data.pre_desc = "poke 3 times";
        data.post_desc = "did poke 3 times";
        data.background = "shop_cell_mid.png";
        data.icon = "shop_button_zoin_overlay.png";
        data.percentComplete = 50.0f;
        data.award = 60;
        list.Add(data);

        data = new AchievementData();
        data.id = "6";
        data.name = "poker5";
        data.pre_desc = "poke 3 times";
        data.post_desc = "wweeeehaw";
        data.background = "shop_cell_mid.png";
        data.icon = "shop_button_zoin_overlay.png";
        data.percentComplete = 100.0f;
        data.award = 100;
        list.Add(data);

        data = new AchievementData();
        data.id = "7";
        data.name = "poker5";
        data.pre_desc = "poke 3 times";
        data.post_desc = "did poke 3 times";
        data.background = "shop_cell_mid.png";
        data.icon = "shop_button_zoin_overlay.png";
        data.award = 100;
        list.Add(data);

        data = new AchievementData();
        data.id = "8";
        data.name = "poker5";
        data.pre_desc = "poke 3 times";
        data.post_desc = "did poke 3 times";
        data.background = "shop_cell_mid.png";
        data.icon = "shop_button_zoin_overlay.png";
        data.percentComplete = 100.0f;
        data.award = 100;
        list.Add(data);

        data = new AchievementData();
        data.id = "9";
        data.name = "poker5";
        data.pre_desc = "poke 3 times";
        data.post_desc = "did poke 3 times";
        data.background = "shop_cell_mid.png";
        data.icon = "shop_button_zoin_overlay.png";
        data.award = 100;
        list.Add(data);

        data = new AchievementData();
        data.id = "10";
        data.name = "poker5";
        data.pre_desc = "poke 3 times";
        data.post_desc = "poked 3 times";
        data.background = "shop_cell_mid.png";
        data.icon = "shop_button_zoin_overlay.png";
        data.award = 5;
        list.Add(data);
        
        SetupData(onCloseButtonClicked, list.ToArray());
    }

    /// <summary>
    /// Builds the overview from the landscape XIB, styles the header and close button, adds the
    /// view to the root window and wires the close button. A second call logs an error and returns.
    /// </summary>
    void CreateAchievementView()
    {
        if (achievementOverview != null)
        {
            UnityEngine.Debug.LogError("Error achievement overview allready created");
            return;
        }

        achievementOverview = new AchievementOverview(this);
        achievementOverview.initWithNibName("AchievementOverview-landscape.xib", null);
        achievementOverview.viewBackground.setColor(0.0f, 0.0f, 0.0f, 1.0f);
        achievementOverview.headerTitle.setColor(0, 0, 0, 0);
        achievementOverview.headerTitle.setTextAlignment("center");
        achievementOverview.headerCloseButton.setBackgroundImageForState("SharedExitButton-pressed.png", ui.Button.State.Pressed);
        achievementOverview.headerCloseButton.setBackgroundImageForState("SharedExitButton.png", ui.Button.State.Normal);
        achievementOverview.headerCloseButton.setColor(1.0f, 0.89411765f, 0.53333336f, 1.0f);

        if (achievementOverview.view == null)
        {
            UnityEngine.Debug.LogError("Error, viewcontroller view was null");
        }

        Window w = ui.Window.GetRoot();
        w.addSubview(achievementOverview.view, true);
        w.setVisible(true);
        
        // The click routes through OnCloseButtonClicked, so the callback stored by SetupData is
        // read at click time rather than at creation.
        achievementOverview.headerCloseButton.AddClickAction(OnCloseButtonClicked);
    }

    public void ShowAchievementOverview()
    {
        // Only the first call creates the view. Later calls leave the existing view as it is.
        if (achievementOverview == null)
        {
            CreateAchievementView();
        }
    }

    public void OnCloseButtonClicked()
    {
        if(this.closeButtonClickedDelegate != null)
            this.closeButtonClickedDelegate();
    }

    public AchievementData getDataForAchievementByIndex(int index)
    {
        int i = 0;
        // Walks the keys while counting positions, so rows follow the dictionary's key enumeration
        // order and each lookup grows with the record count. An index below zero, or at or beyond
        // the count, yields null.
        foreach (string key in achievementMap.Keys)
        {
            if (index == i)
            {
                return achievementMap[key];
            }
            i++;
        }

        return null;
    }

    public int getTotalNumberOfAchievements()
    {
        return achievementMap.Count;
    }
}
