/// <summary>
/// Lists the two language choices, en and ch_CH, offered to the font system.
/// </summary>
public enum LanguageForFontSystem
{
	en,
	ch_CH,
}
