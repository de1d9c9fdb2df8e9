/*
 * Table cell holding the labels and images that AchievementOverview fills for one achievement.
 */
using ui;

public class AchievementOverviewCell : TableViewCell
{
	public Label name;
	public Label desc;
	public Label progress;
	public ImageView background;
	public ImageView icon;
	
	public AchievementOverviewCell ()
	{
	}
	
	public static AchievementOverviewCell alloc ()
	{
		return new AchievementOverviewCell ();
	}
}
