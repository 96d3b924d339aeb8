/*
 * Lays out a native pointer and its length sequentially for interop.
 */
using System.Runtime.InteropServices;

namespace A4Office;

[StructLayout(LayoutKind.Sequential)]
internal struct Buffer
{
    public nint Data;
    public nuint Len;
}
