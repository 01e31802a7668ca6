/*
 * Declares enumerations for the test colours and colour-temperature targets, and a struct grouping
 * a named target's coordinates, gains and XYZ value.
 */
using COLORPLATFORM;

namespace UniformityCompensation
{
    public enum _ColorType
    {
        _White,
        _Red,
        _Green,
        _Blue,
        _Black,
        _Grid,
        _ColorSize
    }

    public enum _CTType
    {
        _6500K,
        _5800K,
        _9300K,
        _5000K,
        _7500K,
        _CTSize
    }

    public struct _CT_TarCoor
    {
        public string name;
        public double[] coor;
        public double[] CT_Gain;
        public _XYZ TCord;
    }
}
