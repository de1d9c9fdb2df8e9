/// <summary>
/// Enums choosing how UI is drawn, and where and in which units text is placed.
/// </summary>
public enum UIDrawMode
{
	Null,
	Mesh,
	OnGUI,
	Shape
}

/// <summary>
/// Helper enums
/// </summary>
public enum TextOrigin 
{
	TopLeft,
	TopRight,
	BottomLeft,
	BottomRight,
	Center
}

public enum TextUnits 
{
	Pixels,
	ScreenNormalized
}
