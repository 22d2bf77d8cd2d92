/*
 * Plain colour data, a sky background's top and bottom colours plus a platform colour, marked
 * [Serializable] so Unity can store it in serialized fields.
 */
using System;
using UnityEngine;
namespace QuaroNor
{
	[Serializable]
	public class ColorPack   {
		public SkyBackground skyBackground;
		public Color platform;
	}
	[Serializable]
	public class SkyBackground   {
		public Color top;
		public Color bottom;
		public SkyBackground(Color top,  Color bottom){
			this.top = top;
			this.bottom = bottom;
		}
	}
}
