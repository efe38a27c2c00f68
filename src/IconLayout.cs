/*
 * Places icons on a centred grid: the constructor sizes a band of rows and fits a uniformly scaled
 * area to it, and GetRect maps an item index to its cell.
 */
using UnityEngine;

public struct IconLayout
{
  int rowCount, itemsPerRow;
  public Rect Area;

  public IconLayout(Rect space, int count, int maxItemsPerRow, float yPosition, float maxheight)
  {
    // Ceiling division, so 7 items at 3 per row gives 3 rows.
    this.rowCount = count % maxItemsPerRow == 0 ? count / maxItemsPerRow : (count / maxItemsPerRow) + 1; 
    this.itemsPerRow = Mathf.Min(count, maxItemsPerRow);

    var group = new UIUtility.Group(space);
    var heightSlice = group.VCenter(maxheight * rowCount, yPosition);
    this.Area = heightSlice.Anchor(new Vector2(itemsPerRow,rowCount), new Vector2(.5f, .5f), UIScale.Uniform);
  }

  public Rect GetRect(int index, int rowOffset = 0)
  {
    int x = index % itemsPerRow;
    int y = index / itemsPerRow;
    // The offset shifts the column but is clamped to stay in the same row.
    x = Mathf.Clamp(x + rowOffset, 0, itemsPerRow - 1);

    var grid = new UIUtility.Group(Area).Grid(itemsPerRow, rowCount);
    Rect result = grid.Cell(x, y);

    return result;
  }
}
