// Stand-in for the quantity and metadata types of the microscope API (Rendario.Common.*), which
// belongs to the microscope: only what the autofocus library calls. See README.md.

namespace Rendario.Common.Quantities
{
    /// <summary>
    /// A length in metres.
    /// </summary>
    public struct Length
    {
        private readonly double _metres;

        private Length(double metres)
        {
            _metres = metres;
        }

        public static explicit operator Length(double metres)
        {
            return new Length(metres);
        }

        public static explicit operator double(Length length)
        {
            return length._metres;
        }
    }
}

namespace Rendario.Common.Metadata
{
    /// <summary>
    /// The beams of the microscope.
    /// </summary>
    public enum BeamType
    {
        ElectronBeam
    }
}
