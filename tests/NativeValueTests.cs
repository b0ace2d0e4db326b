/*
 * Checks that NativeValue and WpHTMLPointerRange copy and clear all of their bytes, using an int
 * and a long as storage.
 */
using Bentley;
using Xunit;

public unsafe class NativeValueTests
{
    [Fact]
    public void NativeValueIsAssignedAndDestructedWhole()
    {
        // Every byte differs, so a partial copy or clear would show.
        int source = 0x12345678, target = 0;

        NativeValue.Assign((NativeValue*)&target, (NativeValue*)&source);
        Assert.Equal(0x12345678, target);

        NativeValue.Destruct((NativeValue*)&target);
        Assert.Equal(0, target);
    }

    [Fact]
    public void PointerRangeIsCopiedAndDestroyedWhole()
    {
        long source = 0x0102030405060708, target = 0;

        WpHTMLPointerRange.CopyFrom((WpHTMLPointerRange*)&target, (WpHTMLPointerRange*)&source);
        Assert.Equal(0x0102030405060708, target);

        WpHTMLPointerRange.Destroy((WpHTMLPointerRange*)&target);
        Assert.Equal(0, target);
    }
}
