/*
 * Plain data holder for one banner: name, description text, badge texture and coin award.
 */
using UnityEngine;

public class AchievementItem {
	public string name;
	public string description;
	public Texture badgeTex;
	public int coinAward;
	
	public AchievementItem(string name, string description, Texture badgeTex,
			int coinAward) {
		this.name = name;
		this.description = description;
		this.badgeTex = badgeTex;
		this.coinAward = coinAward;
	}
}
