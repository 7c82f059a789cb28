/// <summary>
/// The design size of the screen: landscape, 1024 by 768.
/// </summary>
public static class Camera2D
{
    public static float targetWidth = 1024f;
    public static float targetHeight = 768f;
}
