/*
 * Overlays a UInt32 and a float at offset 0, so the same four bytes can be read as either type.
 */
using System;

namespace BELNONIA
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    internal struct UnionUintFloat
    {
        [System.Runtime.InteropServices.FieldOffset(0)]
        public UInt32 _uint;
        [System.Runtime.InteropServices.FieldOffset(0)]
        public float _float;
    }
    public delegate void UpdateDelegate();
}
