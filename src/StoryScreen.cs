/*
 * Story slideshow; on reaching the end it logs sceneFadeInTimer and notifies Game.
 */
using UnityEngine;

public class StoryScreen : Slideshow {
	public override void Skipped() {
		ServerLog.LogStorySkipped( sceneFadeInTimer );

		Game.GetInstance().StorySkipped();
	}
}
