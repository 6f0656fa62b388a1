/*
 * Declares three enums of named options: a lighting mode, color ramp palettes, and dissolve
 * texture shapes with a separate custom value.
 */
using UnityEngine;
using System;

using Object = UnityEngine.Object;

#pragma warning disable 219, 1591

namespace SpriteColorFX
{
	public enum LightMode
	{
		UnLit = 0,
		BumpLit = 1
	}
		
		/// <summary>
		/// Members get implicit values from 0 in declaration order, so reordering them changes each
		/// member's number.
		/// </summary>
		public enum SpriteColorRampPalettes
		{
			Fire1,
			Fire2,
			Water1,
			Gem1,
			Air1,
			Crystal1,
			Wood1,
			Wood2,
			Stone1,
			Stone2,
			Metal1,
			Metal2
		}
		
	    public enum DissolveTextureType
		{
			Burn = 0,
			Explosion = 1,
			Grow = 2,
			Horizontal = 3,
			Organic = 4,
			Pixel = 5,
			Plasma = 6,
			Sphere = 7,
			Vertical = 8,
			Radial = 9,
			Radial5 = 10,
			RaysCenter = 11,
			RaysCorner = 12,
			Spiral = 13,
			SpiralFast1 = 14,
			SpiralFast2 = 15,
			SpiralFract = 16,
			Squares = 17,
			Waves = 18,
			WavesVertical = 19,
			/// <summary>
			/// Values 20 through 98 have no name.
			/// </summary>
			Custom = 99
		}
		
		
#pragma warning restore 219, 1591
}
