namespace IxtaVel.App.Services;

/// <summary>A screen rectangle in device pixels; <see cref="EmulatedScreen"/> is its DIP-side sibling.</summary>
public readonly record struct PxRect(int X, int Y, int W, int H);
