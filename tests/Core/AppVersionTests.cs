/*
 * Checks AppVersion.FromString: three-part or two-part input becomes major, minor and patch, with
 * a missing patch as 0. Four parts or a non-number throw, or give an uninitialised version when
 * throwExceptions is false.
 */
using System;
using Tangle;
using Xunit;

public class AppVersionTests
{
    [Fact]
    public void FromString_ParsesTheInputAndPadsToThreeParts()
    {
        Assert.Equal(new AppVersion(13, 1, 4), AppVersion.FromString("13.1.4"));
        Assert.Equal(new AppVersion(2, 5, 0), AppVersion.FromString("2.5"));
    }

    [Fact]
    public void FromString_RejectsMalformedInput()
    {
        Assert.Throws<ArgumentException>(() => AppVersion.FromString("1.2.3.4"));
        Assert.Throws<ArgumentException>(() => AppVersion.FromString("1.x"));
        Assert.True(AppVersion.FromString("1.x", throwExceptions: false).Uninitalized());
    }
}
