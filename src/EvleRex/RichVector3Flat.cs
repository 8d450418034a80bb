/*
 * A mutable three-component point stored as doubles; the float constructor widens its arguments,
 * and the default constructor gives the origin.
 */
namespace EvleRex
{
	public class RichVector3Flat
	{
        public double x { get; set; }
		public double y { get; set; }
		public double z { get; set; }

		public RichVector3Flat()
		{
			x = 0.0f;
			y = 0.0f;
			z = 0.0f;
		}

		public RichVector3Flat(double x, double y, double z)
        {
            this.x = x;
			this.y = y;
			this.z = z;
		}

		public RichVector3Flat(float x, float y, float z)
		{
            this.x = x;
			this.y = y;
			this.z = z;
		}
	}
}
