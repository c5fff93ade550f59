/// <summary>
/// Copies position and size from dest onto the tile it's called on.
/// </summary>
public static class SceneTilePlacement {
  public static void CopyPlacement(this Tile t,Tile dest) {
    t.X=dest.X;t.Y=dest.Y;t.Width=dest.Width;t.Height=dest.Height;
  }
}
