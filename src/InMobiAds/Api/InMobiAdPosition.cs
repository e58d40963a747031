/*
 * Seven screen anchor positions for placing an ad, from top-left to bottom-right.
 */
namespace InMobiAds.Api {

	public enum InMobiAdPosition {
		TopLeft,
		TopCenter,
		TopRight,
		Centered,
		BottomLeft,
		BottomCenter,
		BottomRight
	}

}
