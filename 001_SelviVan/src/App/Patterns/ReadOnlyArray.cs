namespace App.Patterns;

/// <summary>A read-only list over an array, as the compiler makes for a collection expression.</summary>
internal sealed class ReadOnlyArray<T>(T[] items) : System.Collections.ObjectModel.ReadOnlyCollection<T>(items);
