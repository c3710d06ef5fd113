namespace TowerVersus
{
  /// <summary>
  /// Enum to determine alignment of a Button or Textbox's label
  /// </summary>
  public enum TextAlignment { None = 0, Left = 1 << 0, Center = 1 << 1, Right = 1 << 2, Top = 1 << 4, VertCenter = 1 << 5, Bottom = 1 << 6,
    /// <summary>
    /// Horizontal bits are 0–2 and vertical bits 4–6, with bit 3 unused. Each combined value ORs
    /// one of each.
    /// </summary>
    TopLeft = Top | Left, TopCenter = Top | Center, TopRight = Top | Right,
    CenterLeft = VertCenter | Left, CenterCenter = VertCenter | Center, CenterRight = VertCenter | Right,
    BottomLeft = Bottom | Left, BottomCenter = Bottom | Center, BottomRight = Bottom | Right }
}
