/*
 * Pairs an XNA Vector3 position with a float rotation, both public fields left writable after
 * construction.
 */
using Microsoft.Xna.Framework;

namespace Lanralin.Game
{
	public class bxStartPosition
	{
		public Vector3 Position;
		public float Rotation;

		public bxStartPosition( Vector3 inPosition, float inRotation )
		{
			Position = inPosition;
			Rotation = inRotation;
		}
	}
}
