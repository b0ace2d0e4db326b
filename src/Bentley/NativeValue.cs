/*
 * Models a four-byte native value whose destruct and assign operations forward to Module1, which
 * either zeroes the target's bytes or copies the source's four bytes into the target.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

namespace Bentley
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [MiscellaneousBits(64)]
    [DebugInfoInPDB]
    internal struct NativeValue
    {
        [SpecialName]
        public static unsafe void Destruct(NativeValue* target)
        {
            Module1.DestructNative(target);
        }

        [SpecialName]
        public static unsafe void Assign(NativeValue* target, NativeValue* source)
        {
            Module1.AssignNative(target, source);
        }
    }
}
