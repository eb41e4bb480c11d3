using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Drasator;
using Xunit;

/// <summary>
/// A test needing OpenCvSharp's native library, which is served for x86-64 only: skipped on
/// other machines.
/// </summary>
public sealed class X64FactAttribute : FactAttribute
{
    public X64FactAttribute()
    {
        if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
            Skip = "OpenCvSharp's native library exists only for x86-64";
    }
}

static class TestSupport
{
    /// <summary>The profiles the build copies into the output's Resources folder.</summary>
    public static CxColorManager Icc()
    {
        CxColorManager.Instance.SetResourcePath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources"));
        return CxColorManager.Instance;
    }
}

/// <summary>Compares numbers within a tolerance.</summary>
class Near : IEqualityComparer<double>
{
    private readonly double tolerance;
    public Near(double tolerance) { this.tolerance = tolerance; }
    public bool Equals(double a, double b) { return Math.Abs(a - b) <= tolerance; }
    public int GetHashCode(double d) { return 0; }
}
