/*
 * Holds an index paired with a bitmap, as public fields with no logic.
 */
using System;
using System.Drawing;

namespace qualenix
{
	public class IconStruct
	{
		public Int32 idx;
		public Bitmap bmp;

		public IconStruct()
		{
		}
	}
}
