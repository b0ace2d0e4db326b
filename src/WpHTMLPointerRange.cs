/*
 * Opaque eight-byte struct that hands copying and teardown of instances, given by raw pointer, to
 * helper routines on Module1.
 */
#pragma warning disable 109
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Size fixes the struct at eight bytes even though it declares no fields.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct WpHTMLPointerRange
{
	[SpecialName]
	public static unsafe void CopyFrom(WpHTMLPointerRange* target, WpHTMLPointerRange* source)
	{
		Module1.CopyPointerRange(target, source);
	}

	[SpecialName]
	public static unsafe void Destroy(WpHTMLPointerRange* target)
	{
		Module1.ClearPointerRange(target);
	}
}
