/*
 * Plain container pairing a typed data array with its width, height and coordinate system.
 */
using System.Runtime.CompilerServices;
using MathNet.Spatial.Euclidean;

namespace Usuals
{
    public class RawDataAttributes<T>
    {
        public CoordinateSystem CoordinateSystem;
        public int Height;
        public int Width;
        public T[] Data;
    }
}
