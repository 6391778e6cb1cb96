namespace SelviVan.Inbox;

/// <summary>A marked area of the frame, as fractions of its width and height.</summary>
public sealed record NoteRegion(double X, double Y, double W, double H);
