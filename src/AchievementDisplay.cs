/*
 * Shows queued achievement banners one after another at the top of the screen, five seconds each.
 * QueueItem writes into a fixed ring of 32 slots. Update counts down and steps itemCurrent through
 * the ring. OnGUI draws the current slot sliding and fading in and out until the ring has caught
 * up with itemLast.
 */
using UnityEngine;

public class AchievementDisplay : MonoBehaviour {
	private static int maxItems = 32;
	private static float itemDuration = 5f;

	public Texture2D itemBackTex;

	private int itemLast = 0;
	/// <summary>
	/// itemCurrent starts one ahead of itemLast because QueueItem advances itemLast before storing,
	/// so the first queued item lands in slot 1, the slot shown first.
	/// </summary>
	private int itemCurrent = 1;

	private bool itemDisplaying = false;

	private float itemCooldown = itemDuration;

	public TextRenderer text;

	private AchievementItem[] items = new AchievementItem[maxItems];

	public void QueueItem(string name, string description, Texture badgeTex,
			int coinAward) {
		QueueItem(new AchievementItem(name, description, badgeTex, coinAward) );
	}
	
	public void QueueItem(AchievementItem item) {
		itemLast = (itemLast + 1) % maxItems;
		items[itemLast] = item;
		
		itemDisplaying = true;
	}
	
	void Update() {
		if (!itemDisplaying) {
			return;
		}

		// Frame time is capped at 0.2 s, so one long stall cannot skip past an item.
		float diff = Mathf.Min (0.2f, Time.deltaTime);
		itemCooldown -= diff;
		
		if (itemCooldown < 0) {
			itemCurrent++;
			itemCooldown = itemDuration;

			// Compared on the ring, so it holds when itemLast has wrapped past the end.
			if (itemCurrent % maxItems == (itemLast + 1) % maxItems) {
				// Stopping here leaves itemCurrent at itemLast + 1 on the ring, which is exactly
				// the slot the next QueueItem fills.
				itemDisplaying = false;
			}
			
			itemCurrent = itemCurrent % maxItems;
		}
	}
	
	void OnGUI() {
		if (!itemDisplaying) {
			return;
		}

		GUI.depth = -1;
		
		// cooldownAlpha runs from 1 down to 0 over an item. The top 0.2 of that range eases in and
		// the bottom 0.2 eases out. Example: itemCooldown 4.5 gives 0.9, so alpha = 1 - 0.1/0.2 =
		// 0.5 before smoothing.
		float cooldownAlpha = Mathf.Clamp01(itemCooldown / itemDuration);
		
		float fadeInDur = 0.8f;
		float fadeOutDur = 0.2f;
		
		float alpha = 1;
		
		if (cooldownAlpha > fadeInDur) {
			alpha = 1 - (cooldownAlpha - fadeInDur) / ((1 - fadeInDur) );
		}
		
		if (cooldownAlpha < fadeOutDur) {
			alpha = (cooldownAlpha) / fadeOutDur;
		}
		
		alpha = Mathf.SmoothStep(0, 1, alpha);
		

		AchievementItem item = items[itemCurrent];		
		
		string title = item.name;
		string description = item.description;
		Texture badge = item.badgeTex;
		
		
		float w = 384;
		float h = 48;
		
		float xPos = 480f/2;
		float yPos = 0f;
		
		Rect backrect = Rez.RectFrom480x320(xPos, yPos, w, h, true, true);
		backrect.x -= backrect.width/2;
		// Lifts the banner by its own height times 1 - alpha, so it slides down into place as it
		// fades in and back up as it fades out.
		backrect.y -= backrect.height * (1-alpha);
		
		float relScale = Rez.BorderedScale();

		GUI.DrawTexture(backrect, itemBackTex);
		
		Rect badgeRect = Rez.RectFrom480x320(0, 0, h, h, true, true);
		badgeRect.x += backrect.x;
		badgeRect.y += backrect.y;
		
		GUI.DrawTexture(badgeRect, badge);
		
		Vector2 topright = new Vector2(badgeRect.xMax, badgeRect.yMin);
		
		
		float scale = 0.5f * Rez.BorderedScale();
		
		float titleX = topright.x + 8 * scale;
		float titleY = topright.y + 8 * scale;
		
		text.DrawTextLineSmall(1, titleX, titleY, 0.24f * scale, title, 0, 0);



		string[] lines = description.Split(new char[] { '\n' });
		
		float descrX = topright.x + 8 * scale;
		float descrY = topright.y + 8 * scale + 24 * scale + 4*scale;


		foreach (string line in lines) {
			text.DrawTextLineSmall(1, descrX, descrY, 0.24f * scale, line, 0, 0);
			descrY += 24 * scale;
		}
		
		
		if (item.coinAward > 0) {
			string coinAward = "+" + item.coinAward + "$";
			
			float coinX = backrect.xMax - 8 * scale;
			float coinY = backrect.yMax - 8 * scale;
			
			text.DrawTextLineSmall(1, coinX, coinY, 0.24f * scale, coinAward, 1, 1);
		}
	}
}
