/*
 * Checks that RawDataAttributes keeps the Math.NET CoordinateSystem it is given, so a translation
 * by (1, 2, 3) moves the origin to (1, 2, 3).
 */
using MathNet.Spatial.Euclidean;
using Xunit;

namespace Usuals.Tests
{
    public class RawDataAttributesTests
    {
        [Fact]
        public void StoredCoordinateSystemTransformsAPoint()
        {
            var raw_data = new RawDataAttributes<byte>
            {
                CoordinateSystem = CoordinateSystem.Translation(new Vector3D(1, 2, 3)),
                Width = 2,
                Height = 1,
                Data = new byte[] { 7, 8 }
            };

            Assert.Equal(new Point3D(1, 2, 3), raw_data.CoordinateSystem.Transform(new Point3D(0, 0, 0)));
        }
    }
}
