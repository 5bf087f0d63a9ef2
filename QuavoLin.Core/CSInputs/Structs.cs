using QuavoLin.CSInputs.Enums;

namespace QuavoLin.CSInputs.Structs
{
    public struct KeyboardData
    {
        public KeyboardKeys Key;
        public KeyFlags Flags;
    }

    public struct MouseData
    {
        public MouseKeys Key;
        public KeyFlags Flags;
    }
}
