/*
 * Registers the Unity implementation and this assembly with Unity, turns each game achievement
 * into an AchievementData entry and opens the achievement overview; closing it loads the scene
 * named in nextSceneName.
 */
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;

public class KillerSnakeAchievementSystem : MonoBehaviour
{
	public UnityImpl unityImpl;
	public string nextSceneName;
	
	public KillerSnakeAchievementSystem()
	{
	}
	
	void Start()
	{
		Unity.unity = unityImpl;
		Unity.AddExecutingAssembly();
		Unity.AddAssembly(Assembly.GetExecutingAssembly());
		AchievementSystem ach = new AchievementSystem();
		
		List<AchievementData> achievementData = new List<AchievementData>();
		foreach (Achievement achievement in Game.GetInstance().achievements)
		{
			achievementData.Add(new AchievementData
			{
				award = achievement.coinAward,
				icon = achievement.badgePath,
				id = achievement.internalName,
				name = achievement.title,
				background = "AchievementCellBack",
				showAwards = true,
				percentComplete = 100.0f * achievement.ComputeRatio()
			});
		}
		
		// OnCloseButtonClicked is handed over as the close callback.
		ach.SetupData(OnCloseButtonClicked, achievementData.ToArray());
		ach.ShowAchievementOverview();
	}
	
	public void OnCloseButtonClicked()
	{
		Application.LoadLevel(nextSceneName);
	}
}
