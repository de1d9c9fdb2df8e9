/*
 * Easing curves for interpolation, from an instant step through linear to quintic.
 */
namespace ui
{
	public enum EasingType {
		Step,
		Linear,
		Sine,
		Quadratic,
		Cubic,
		Quartic,
		Quintic,
	}

}
