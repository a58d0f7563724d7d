namespace Overlay;

/// <summary>Messages of the overlay window's failures.</summary>
internal static class AppIdentity
{
    public const string WindowCreateFailed = "The pie menu overlay window could not be created.";
    public const string GdiSurfaceFailed = "The pie menu overlay's drawing surface could not be created.";
}
