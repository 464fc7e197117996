/*
 * Pairs an integer index with a bitmap in one small value type.
 */
using System.Drawing;

namespace qualenix {
  #region IconManager
  /// <summary>
  /// A default instance holds idx 0 and a null bmp.
  /// </summary>
  internal struct IconStructure { internal int idx; internal Bitmap bmp; }
  #endregion
}
