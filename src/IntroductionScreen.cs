using UnityEngine;

public class IntroductionScreen : Slideshow {

	public override void Skipped()
	{
		// "intro_skipped" has a "time" = time spent watching intro.
		ServerLog.LogIntroSkipped(sceneFadeInTimer);
		Game.GetInstance().IntroSkipped();
    }

}
