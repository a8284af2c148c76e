/*
 * Returns false for a null spot, otherwise the spot's Valid flag.
 */
namespace sdk
{
    public static class CameraStreamSpotExtension
    {
	    public static bool valid(this CameraStreamSpot css)
	    {
            return css?.Valid ?? false;
	    }

    }
}
