/*
 * Converts colors between ICC device profiles loaded from files, sRGB, CIE Lab and a CMYK profile
 * through the Little CMS native library. It also computes sRGB to Lab, Lab to LCh and CIEDE2000
 * distances in managed code for nearest-color lookup. A single lazily created instance stores the
 * profile paths and caches native transform handles in fields. SetResourcePath has to run before
 * any profile-based call, because each transform is built on first use by opening files from those
 * paths. Every transform call pins managed arrays, runs cmsDoTransform over the raw pointers, then
 * frees the pins. The static color-math methods use no instance state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Drasator
{
    public class CxColorManager
    {
        /// <summary>
        /// Each handle starts as IntPtr.Zero, which the code reads as "not built yet". Each public
        /// method checks its own field, builds the transform once and reuses it on every later
        /// call.
        /// </summary>
        private IntPtr nanoV1ImageTransform;
        private IntPtr nanoV2ImageTransform;
        private IntPtr nanoV1RgbTransform;
        private IntPtr nanoV2RgbTransform;
        private IntPtr nanoV1LabTransform;
        private IntPtr nanoV2LabTransform;
        private IntPtr labToNanoV1Transform;
        private IntPtr labToNanoV2Transform;
        private IntPtr nanoV1CmykTransform;
        private IntPtr nanoV2CmykTransform;
        private IntPtr labToSrgbTransform;
        private IntPtr labToCmykTransform;
        /// <summary>
        /// These paths are read only when a transform is first built. Handles already cached keep
        /// the profile they were built from, so calling SetResourcePath again does not change them.
        /// </summary>
        private string nanoV1ProfilePath;
        private string nanoV2ProfilePath;
        private string cmykProfilePath;
        /// <summary>
        /// Value passed as the intent argument to cmsCreateTransform.
        /// </summary>
        private const int AbsoluteColorimetricIntent = 3;
        /// <summary>
        /// Value passed as the flags argument to cmsCreateTransform.
        /// </summary>
        private const int NoCacheFlag = 64;
        /// <summary>
        /// D65 white in XYZ on the same 0..100 scale that SRGBToXYZ produces. XYZToLab divides by
        /// it, so sRGB white (255,255,255) comes out as Lab (100, 0, 0).
        /// </summary>
        private static readonly CxXYZColor D65ReferenceWhite = new CxXYZColor(95.047, 100d, 108.883);

        /// <summary>
        /// Assigned only through Instance. The constructor is private, so Instance is the only way
        /// to obtain an object.
        /// </summary>
        private static CxColorManager instance;

        public static CxColorManager Instance
        {
            get
            {
                return instance ?? (instance = new CxColorManager());
            }
        }

        /// <summary>
        /// Native entry points return handles as IntPtr. The code treats IntPtr.Zero from the open
        /// and create calls as failure and checks for it before using a handle.
        /// </summary>
        [DllImport("lcms2.dll", EntryPoint = "cmsOpenProfileFromFile")]
        private static extern IntPtr cmsOpenProfileFromFile(string p0, string p1);

        [DllImport("lcms2.dll", EntryPoint = "cmsCloseProfile")]
        private static extern bool cmsCloseProfile(IntPtr p0);

        [DllImport("lcms2.dll", EntryPoint = "cmsCreate_sRGBProfile")]
        private static extern IntPtr cmsCreate_sRGBProfile();

        [DllImport("lcms2.dll", EntryPoint = "cmsCreateLab4Profile")]
        private static extern IntPtr cmsCreateLab4Profile(IntPtr p0);

        [DllImport("lcms2.dll", EntryPoint = "cmsCreateTransform")]
        private static extern IntPtr cmsCreateTransform(IntPtr p0, uint p1, IntPtr p2, uint p3, uint p4, uint p5);

        [DllImport("lcms2.dll", EntryPoint = "cmsDoTransform")]
        private static extern void cmsDoTransform(IntPtr p0, IntPtr p1, IntPtr p2, uint p3);

        private CxColorManager()
        {
        }

        /// <summary>
        /// Only combines the directory with three fixed file names. No file is opened or checked
        /// here, so a wrong directory surfaces later, when a transform is first built.
        /// </summary>
        public void SetResourcePath(string resourcePath)
        {
            this.nanoV1ProfilePath = Path.Combine(resourcePath, "DRASATOR_NANO_V1.icc");
            this.nanoV2ProfilePath = Path.Combine(resourcePath, "DRASATOR_NANO_V2.icc");
            this.cmykProfilePath = Path.Combine(resourcePath, "GRACoL2006_Coated1v2.icc");
        }

        /// <summary>
        /// imageSize is the side length of a square image. nanoModel 1 selects the V1 profile; any
        /// other value, such as 0 or 3, selects V2.
        /// </summary>
        public byte[] transformNanoImageToICCProfiledImage(byte[] image, int imageSize, int nanoModel)
        {
            return nanoModel == 1 ? TransformNanoV1Image(image, imageSize) : TransformNanoV2Image(image, imageSize);
        }

        private byte[] TransformNanoV1Image(byte[] image, int imageSize)
        {
            // The pixel count is imageSize squared. For example, 640 gives 409,600 pixels and an
            // output array of 1,638,400 bytes. The native call reads by this count, not by array
            // length, so the input must hold that many pixels.
            uint pixelCount = (uint)(imageSize * imageSize);
            // Pinning stops the garbage collector from moving the array while native code reads it
            // through the raw pointer. Both pins are freed only after cmsDoTransform returns.
            GCHandle inputHandle = GCHandle.Alloc(image, GCHandleType.Pinned);
            IntPtr inputPtr = inputHandle.AddrOfPinnedObject();
            if (this.nanoV1ImageTransform == IntPtr.Zero)
            {
                // The same format constant is passed for input and output, so pixels move from the
                // device profile to sRGB with an unchanged layout. This constant differs from the
                // one used for single colors, so the image and color handles cannot be shared.
                this.nanoV1ImageTransform = CreateSRGBTransform(this.nanoV1ProfilePath, 278681u);
            }
            // Four bytes per pixel, matching the pixelCount passed to cmsDoTransform.
            byte[] output = new byte[(int)pixelCount * 4];
            GCHandle outputHandle = GCHandle.Alloc(output, GCHandleType.Pinned);
            IntPtr outputPtr = outputHandle.AddrOfPinnedObject();
            cmsDoTransform(this.nanoV1ImageTransform, inputPtr, outputPtr, pixelCount);
            inputHandle.Free();
            outputHandle.Free();
            return output;
        }

        /// <summary>
        /// The same steps as TransformNanoV1Image, but with the V2 profile path and its own cached
        /// handle; keep the two in step when editing either.
        /// </summary>
        private byte[] TransformNanoV2Image(byte[] image, int imageSize)
        {
            uint pixelCount = (uint)(imageSize * imageSize);
            GCHandle inputHandle = GCHandle.Alloc(image, GCHandleType.Pinned);
            IntPtr inputPtr = inputHandle.AddrOfPinnedObject();
            if (this.nanoV2ImageTransform == IntPtr.Zero)
            {
                this.nanoV2ImageTransform = CreateSRGBTransform(this.nanoV2ProfilePath, 278681u);
            }
            byte[] output = new byte[(int)pixelCount * 4];
            GCHandle outputHandle = GCHandle.Alloc(output, GCHandleType.Pinned);
            IntPtr outputPtr = outputHandle.AddrOfPinnedObject();
            cmsDoTransform(this.nanoV2ImageTransform, inputPtr, outputPtr, pixelCount);
            inputHandle.Free();
            outputHandle.Free();
            return output;
        }

        public CxRGBColor transformNanoRGBToICCProfiledsRGB(CxRGBColor nanoRGBColor, int nanoModel)
        {
            return nanoModel == 1 ? TransformNanoV1RGBToSRGB(nanoRGBColor) : TransformNanoV2RGBToSRGB(nanoRGBColor);
        }

        private CxRGBColor TransformNanoV1RGBToSRGB(CxRGBColor nanoRGBColor)
        {
            if (this.nanoV1RgbTransform == IntPtr.Zero)
            {
                // Uses a different format constant from the image path, because this transform
                // works on three doubles per color rather than bytes.
                this.nanoV1RgbTransform = CreateSRGBTransform(this.nanoV1ProfilePath, 4456472u);
            }
            // Channels go in on a 0..1 scale, so R=128 becomes 0.50196.
            double[] input = new double[3];
            input[0] = nanoRGBColor.R / 255.0;
            input[1] = nanoRGBColor.G / 255.0;
            input[2] = nanoRGBColor.B / 255.0;
            GCHandle inputHandle = GCHandle.Alloc(input, GCHandleType.Pinned);
            IntPtr inputPtr = inputHandle.AddrOfPinnedObject();
            double[] output = new double[3];
            GCHandle outputHandle = GCHandle.Alloc(output, GCHandleType.Pinned);
            IntPtr outputPtr = outputHandle.AddrOfPinnedObject();
            cmsDoTransform(this.nanoV1RgbTransform, inputPtr, outputPtr, 1u);
            // Scales back to 0..255 and clamps. An output of 1.03 gives 262.65, which is clamped
            // to 255, and -0.02 gives -5.1, which becomes 0.
            CxRGBColor result = new CxRGBColor(Math.Min(255.0, Math.Max(0.0, output[0] * 255.0)), Math.Min(255.0, Math.Max(0.0, output[1] * 255.0)), Math.Min(255.0, Math.Max(0.0, output[2] * 255.0)));
            inputHandle.Free();
            outputHandle.Free();
            return result;
        }

        /// <summary>
        /// Mirrors TransformNanoV1RGBToSRGB using the V2 profile and the nanoV2RgbTransform cache.
        /// </summary>
        private CxRGBColor TransformNanoV2RGBToSRGB(CxRGBColor nanoRGBColor)
        {
            if (this.nanoV2RgbTransform == IntPtr.Zero)
            {
                this.nanoV2RgbTransform = CreateSRGBTransform(this.nanoV2ProfilePath, 4456472u);
            }
            double[] input = new double[3];
            input[0] = nanoRGBColor.R / 255.0;
            input[1] = nanoRGBColor.G / 255.0;
            input[2] = nanoRGBColor.B / 255.0;
            GCHandle inputHandle = GCHandle.Alloc(input, GCHandleType.Pinned);
            IntPtr inputPtr = inputHandle.AddrOfPinnedObject();
            double[] output = new double[3];
            GCHandle outputHandle = GCHandle.Alloc(output, GCHandleType.Pinned);
            IntPtr outputPtr = outputHandle.AddrOfPinnedObject();
            cmsDoTransform(this.nanoV2RgbTransform, inputPtr, outputPtr, 1u);
            CxRGBColor result = new CxRGBColor(Math.Min(255.0, Math.Max(0.0, output[0] * 255.0)), Math.Min(255.0, Math.Max(0.0, output[1] * 255.0)), Math.Min(255.0, Math.Max(0.0, output[2] * 255.0)));
            inputHandle.Free();
            outputHandle.Free();
            return result;
        }

        public CxLABColor transformNanoRGBToICCProfiledLab(CxRGBColor nanoRgbColor, int nanoModel)
        {
            return nanoModel == 1 ? TransformNanoV1RGBToLab(nanoRgbColor) : TransformNanoV2RGBToLab(nanoRgbColor);
        }

        private CxLABColor TransformNanoV1RGBToLab(CxRGBColor nanoRgbColor)
        {
            if (this.nanoV1LabTransform == IntPtr.Zero)
            {
                // The input and output constants differ because the destination is the built-in
                // Lab profile. The output is read as three doubles in L, a, b order.
                this.nanoV1LabTransform = CreateLabTransform(this.nanoV1ProfilePath, 4456472u, 4849688u);
            }
            double[] input = new double[3];
            input[0] = nanoRgbColor.R / 255.0;
            input[1] = nanoRgbColor.G / 255.0;
            input[2] = nanoRgbColor.B / 255.0;
            GCHandle inputHandle = GCHandle.Alloc(input, GCHandleType.Pinned);
            IntPtr inputPtr = inputHandle.AddrOfPinnedObject();
            double[] output = new double[3];
            GCHandle outputHandle = GCHandle.Alloc(output, GCHandleType.Pinned);
            IntPtr outputPtr = outputHandle.AddrOfPinnedObject();
            cmsDoTransform(this.nanoV1LabTransform, inputPtr, outputPtr, 1u);
            CxLABColor result = default(CxLABColor);
            // Clamps L to 0..100 and a, b to -128..128. For example, (101.3, -131, 40) becomes
            // (100, -128, 40).
            result.L = Math.Min(100.0, Math.Max(0.0, output[0]));
            result.A = Math.Min(128.0, Math.Max(-128.0, output[1]));
            result.B = Math.Min(128.0, Math.Max(-128.0, output[2]));
            inputHandle.Free();
            outputHandle.Free();
            return result;
        }

        private CxLABColor TransformNanoV2RGBToLab(CxRGBColor nanoRgbColor)
        {
            if (this.nanoV2LabTransform == IntPtr.Zero)
            {
                this.nanoV2LabTransform = CreateLabTransform(this.nanoV2ProfilePath, 4456472u, 4849688u);
            }
            double[] input = new double[3];
            input[0] = nanoRgbColor.R / 255.0;
            input[1] = nanoRgbColor.G / 255.0;
            input[2] = nanoRgbColor.B / 255.0;
            GCHandle inputHandle = GCHandle.Alloc(input, GCHandleType.Pinned);
            IntPtr inputPtr = inputHandle.AddrOfPinnedObject();
            double[] output = new double[3];
            GCHandle outputHandle = GCHandle.Alloc(output, GCHandleType.Pinned);
            IntPtr outputPtr = outputHandle.AddrOfPinnedObject();
            cmsDoTransform(this.nanoV2LabTransform, inputPtr, outputPtr, 1u);
            CxLABColor result = default(CxLABColor);
            result.L = Math.Min(100.0, Math.Max(0.0, output[0]));
            result.A = Math.Min(128.0, Math.Max(-128.0, output[1]));
            result.B = Math.Min(128.0, Math.Max(-128.0, output[2]));
            inputHandle.Free();
            outputHandle.Free();
            return result;
        }

        public CxRGBColor transformLabToNanoRGB(CxLABColor labColor, int nanoModel)
        {
            return nanoModel == 1 ? TransformLabToNanoV1RGB(labColor) : TransformLabToNanoV2RGB(labColor);
        }

        /// <summary>
        /// The reverse of the Lab path. Lab values go in unscaled, and the 0..1 device result is
        /// multiplied by 255 without clamping. An output of 1.02 reaches the caller as 260.1.
        /// </summary>
        private CxRGBColor TransformLabToNanoV1RGB(CxLABColor labColor)
        {
            if (this.labToNanoV1Transform == IntPtr.Zero)
            {
                // CreateFromLabTransform puts Lab on the source side, so here the format arguments
                // are given in Lab-then-device order.
                this.labToNanoV1Transform = CreateFromLabTransform(this.nanoV1ProfilePath, 4849688u, 4456472u);
            }
            double[] input = new double[3];
            input[0] = labColor.L;
            input[1] = labColor.A;
            input[2] = labColor.B;
            GCHandle inputHandle = GCHandle.Alloc(input, GCHandleType.Pinned);
            IntPtr inputPtr = inputHandle.AddrOfPinnedObject();
            double[] output = new double[3];
            GCHandle outputHandle = GCHandle.Alloc(output, GCHandleType.Pinned);
            IntPtr outputPtr = outputHandle.AddrOfPinnedObject();
            cmsDoTransform(this.labToNanoV1Transform, inputPtr, outputPtr, 1u);
            CxRGBColor result = new CxRGBColor(output[0] * 255.0, output[1] * 255.0, output[2] * 255.0);
            inputHandle.Free();
            outputHandle.Free();
            return result;
        }

        /// <summary>
        /// Mirrors TransformLabToNanoV1RGB with the V2 profile and the labToNanoV2Transform cache.
        /// </summary>
        private CxRGBColor TransformLabToNanoV2RGB(CxLABColor labColor)
        {
            if (this.labToNanoV2Transform == IntPtr.Zero)
            {
                this.labToNanoV2Transform = CreateFromLabTransform(this.nanoV2ProfilePath, 4849688u, 4456472u);
            }
            double[] input = new double[3];
            input[0] = labColor.L;
            input[1] = labColor.A;
            input[2] = labColor.B;
            GCHandle inputHandle = GCHandle.Alloc(input, GCHandleType.Pinned);
            IntPtr inputPtr = inputHandle.AddrOfPinnedObject();
            double[] output = new double[3];
            GCHandle outputHandle = GCHandle.Alloc(output, GCHandleType.Pinned);
            IntPtr outputPtr = outputHandle.AddrOfPinnedObject();
            cmsDoTransform(this.labToNanoV2Transform, inputPtr, outputPtr, 1u);
            CxRGBColor result = new CxRGBColor(output[0] * 255.0, output[1] * 255.0, output[2] * 255.0);
            inputHandle.Free();
            outputHandle.Free();
            return result;
        }

        /// <summary>
        /// Builds all three CMYK transforms together. nanoV1CmykTransform serves as the "already
        /// built" flag for the whole set, so it alone decides the early return.
        /// </summary>
        private void EnsureCmykTransforms()
        {
            if (this.nanoV1CmykTransform != IntPtr.Zero)
            {
                return;
            }

            // Only the V1 path is checked, since SetResourcePath assigns all three paths at once.
            if (this.nanoV1ProfilePath == null)
            {
                throw new InvalidOperationException("Resource path has not been set.");
            }

            IntPtr nanoV1Profile = cmsOpenProfileFromFile(this.nanoV1ProfilePath, "r");
            IntPtr nanoV2Profile = cmsOpenProfileFromFile(this.nanoV2ProfilePath, "r");
            IntPtr labProfile = cmsCreateLab4Profile(IntPtr.Zero);
            IntPtr cmykProfile = cmsOpenProfileFromFile(this.cmykProfilePath, "r");
            // If any of the four profiles failed to open, all four are closed and an exception is
            // thrown, so no transform is built from a partial set.
            if (nanoV1Profile == IntPtr.Zero || nanoV2Profile == IntPtr.Zero || labProfile == IntPtr.Zero || cmykProfile == IntPtr.Zero)
            {
                cmsCloseProfile(nanoV1Profile);
                cmsCloseProfile(nanoV2Profile);
                cmsCloseProfile(labProfile);
                cmsCloseProfile(cmykProfile);
                throw new InvalidOperationException("Unable to open CMS profile.");
            }
            // All three transforms share the same CMYK output constant. Their results are read as
            // four doubles in C, M, Y, K order.
            IntPtr v1Transform = cmsCreateTransform(nanoV1Profile, 4456472u, cmykProfile, 4587552u, AbsoluteColorimetricIntent, NoCacheFlag);
            this.nanoV1CmykTransform = v1Transform;
            IntPtr v2Transform = cmsCreateTransform(nanoV2Profile, 4456472u, cmykProfile, 4587552u, AbsoluteColorimetricIntent, NoCacheFlag);
            this.nanoV2CmykTransform = v2Transform;
            IntPtr labTransform = cmsCreateTransform(labProfile, 4849688u, cmykProfile, 4587552u, AbsoluteColorimetricIntent, NoCacheFlag);
            this.labToCmykTransform = labTransform;
            // The profiles are closed once the transforms exist; only the transform handles are
            // kept in fields.
            cmsCloseProfile(nanoV1Profile);
            cmsCloseProfile(nanoV2Profile);
            cmsCloseProfile(labProfile);
            cmsCloseProfile(cmykProfile);
            // Clearing the flag on failure makes the next call retry the whole build instead of
            // returning early.
            if (v1Transform == IntPtr.Zero || v2Transform == IntPtr.Zero || labTransform == IntPtr.Zero)
            {
                this.nanoV1CmykTransform = IntPtr.Zero;
                throw new InvalidOperationException("Unable to create CMS transform.");
            }
        }

        public CxCMYKColor transformNanoRGBToICCProfiledCMYK(CxRGBColor nanoRgbColor, int nanoModel)
        {
            return nanoModel == 1 ? TransformNanoV1RGBToCMYK(nanoRgbColor) : TransformNanoV2RGBToCMYK(nanoRgbColor);
        }

        private CxCMYKColor TransformNanoV1RGBToCMYK(CxRGBColor nanoRgbColor)
        {
            // Must run before the handle is read. It builds the handle on first use and throws if
            // the profiles or transforms cannot be created.
            EnsureCmykTransforms();
            double[] input = new double[3];
            input[0] = nanoRgbColor.R / 255.0;
            input[1] = nanoRgbColor.G / 255.0;
            input[2] = nanoRgbColor.B / 255.0;
            GCHandle inputHandle = GCHandle.Alloc(input, GCHandleType.Pinned);
            IntPtr inputPtr = inputHandle.AddrOfPinnedObject();
            double[] output = new double[4];
            GCHandle outputHandle = GCHandle.Alloc(output, GCHandleType.Pinned);
            IntPtr outputPtr = outputHandle.AddrOfPinnedObject();
            cmsDoTransform(this.nanoV1CmykTransform, inputPtr, outputPtr, 1u);
            CxCMYKColor result = default(CxCMYKColor);
            // Math.Round defaults to round-half-to-even: 12.5 becomes 12 and 13.5 becomes 14.
            // Results are not clamped.
            result.C = Math.Round(output[0]);
            result.M = Math.Round(output[1]);
            result.Y = Math.Round(output[2]);
            result.K = Math.Round(output[3]);
            inputHandle.Free();
            outputHandle.Free();
            return result;
        }

        private CxCMYKColor TransformNanoV2RGBToCMYK(CxRGBColor nanoRgbColor)
        {
            EnsureCmykTransforms();
            double[] input = new double[3];
            input[0] = nanoRgbColor.R / 255.0;
            input[1] = nanoRgbColor.G / 255.0;
            input[2] = nanoRgbColor.B / 255.0;
            GCHandle inputHandle = GCHandle.Alloc(input, GCHandleType.Pinned);
            IntPtr inputPtr = inputHandle.AddrOfPinnedObject();
            double[] output = new double[4];
            GCHandle outputHandle = GCHandle.Alloc(output, GCHandleType.Pinned);
            IntPtr outputPtr = outputHandle.AddrOfPinnedObject();
            cmsDoTransform(this.nanoV2CmykTransform, inputPtr, outputPtr, 1u);
            CxCMYKColor result = default(CxCMYKColor);
            result.C = Math.Round(output[0]);
            result.M = Math.Round(output[1]);
            result.Y = Math.Round(output[2]);
            result.K = Math.Round(output[3]);
            inputHandle.Free();
            outputHandle.Free();
            return result;
        }

        /// <summary>
        /// Uses the built-in sRGB and Lab profiles, with no file path, so this works even before
        /// SetResourcePath. The 0..1 output is scaled by 255 without clamping.
        /// </summary>
        public CxRGBColor transformLabTosRGB(CxLABColor labColor)
        {
            if (this.labToSrgbTransform == IntPtr.Zero)
            {
                IntPtr srgbProfile = cmsCreate_sRGBProfile();
                IntPtr labProfile = cmsCreateLab4Profile(IntPtr.Zero);
                this.labToSrgbTransform = cmsCreateTransform(labProfile, 4849688u, srgbProfile, 4456472u, AbsoluteColorimetricIntent, NoCacheFlag);
                cmsCloseProfile(srgbProfile);
                cmsCloseProfile(labProfile);
            }
            double[] input = new double[3];
            input[0] = labColor.L;
            input[1] = labColor.A;
            input[2] = labColor.B;
            GCHandle inputHandle = GCHandle.Alloc(input, GCHandleType.Pinned);
            IntPtr inputPtr = inputHandle.AddrOfPinnedObject();
            double[] output = new double[3];
            GCHandle outputHandle = GCHandle.Alloc(output, GCHandleType.Pinned);
            IntPtr outputPtr = outputHandle.AddrOfPinnedObject();
            cmsDoTransform(this.labToSrgbTransform, inputPtr, outputPtr, 1u);
            CxRGBColor result = default(CxRGBColor);
            result.R = output[0] * 255.0;
            result.G = output[1] * 255.0;
            result.B = output[2] * 255.0;
            inputHandle.Free();
            outputHandle.Free();
            return result;
        }

        /// <summary>
        /// Shares the transform set built by EnsureCmykTransforms, so it still needs the V1 and V2
        /// profile files to open even though it uses neither.
        /// </summary>
        public CxCMYKColor transformLabToICCProfiledCMYK(CxLABColor labColor)
        {
            EnsureCmykTransforms();
            double[] input = new double[3];
            input[0] = labColor.L;
            input[1] = labColor.A;
            input[2] = labColor.B;
            GCHandle inputHandle = GCHandle.Alloc(input, GCHandleType.Pinned);
            IntPtr inputPtr = inputHandle.AddrOfPinnedObject();
            double[] output = new double[4];
            GCHandle outputHandle = GCHandle.Alloc(output, GCHandleType.Pinned);
            IntPtr outputPtr = outputHandle.AddrOfPinnedObject();
            cmsDoTransform(this.labToCmykTransform, inputPtr, outputPtr, 1u);
            CxCMYKColor result = default(CxCMYKColor);
            result.C = Math.Round(output[0]);
            result.M = Math.Round(output[1]);
            result.Y = Math.Round(output[2]);
            result.K = Math.Round(output[3]);
            inputHandle.Free();
            outputHandle.Free();
            return result;
        }

        /// <summary>
        /// Opens the device ICC file and a built-in sRGB profile and links them with absolute
        /// colorimetric intent. If cmsCreateTransform returns zero, it throws. On success it closes
        /// both profiles and returns only the transform.
        /// </summary>
        private static IntPtr CreateSRGBTransform(string iccPath, uint format)
        {
            IntPtr deviceProfile = cmsOpenProfileFromFile(iccPath, "r");
            IntPtr srgbProfile = cmsCreate_sRGBProfile();
            IntPtr transform = cmsCreateTransform(deviceProfile, format, srgbProfile, format, AbsoluteColorimetricIntent, NoCacheFlag);
            if (transform == IntPtr.Zero)
            {
                throw new InvalidOperationException("Unable to create CMS transform.");
            }

            cmsCloseProfile(deviceProfile);
            cmsCloseProfile(srgbProfile);
            return transform;
        }

        /// <summary>
        /// Device profile as source and the built-in Lab profile as destination. inputFormat
        /// describes device data and outputFormat describes Lab data.
        /// </summary>
        private static IntPtr CreateLabTransform(string iccPath, uint inputFormat, uint outputFormat)
        {
            IntPtr deviceProfile = cmsOpenProfileFromFile(iccPath, "r");
            IntPtr labProfile = cmsCreateLab4Profile(IntPtr.Zero);
            IntPtr transform = cmsCreateTransform(deviceProfile, inputFormat, labProfile, outputFormat, AbsoluteColorimetricIntent, NoCacheFlag);
            if (transform == IntPtr.Zero)
            {
                throw new InvalidOperationException("Unable to create CMS transform.");
            }

            cmsCloseProfile(deviceProfile);
            cmsCloseProfile(labProfile);
            return transform;
        }

        /// <summary>
        /// The profiles are swapped compared with CreateLabTransform. Lab is the source, so
        /// inputFormat describes Lab data and outputFormat describes device data.
        /// </summary>
        private static IntPtr CreateFromLabTransform(string iccPath, uint inputFormat, uint outputFormat)
        {
            IntPtr deviceProfile = cmsOpenProfileFromFile(iccPath, "r");
            IntPtr labProfile = cmsCreateLab4Profile(IntPtr.Zero);
            IntPtr transform = cmsCreateTransform(labProfile, inputFormat, deviceProfile, outputFormat, AbsoluteColorimetricIntent, NoCacheFlag);
            if (transform == IntPtr.Zero)
            {
                throw new InvalidOperationException("Unable to create CMS transform.");
            }

            cmsCloseProfile(deviceProfile);
            cmsCloseProfile(labProfile);
            return transform;
        }

        /// <summary>
        /// A managed path with no ICC profile: gamma-decode sRGB to linear, weight into XYZ, then
        /// convert to Lab against D65 white.
        /// </summary>
        private static CxLABColor SRGBToLab(CxRGBColor rgb)
        {
            return XYZToLab(SRGBToXYZ(rgb), D65ReferenceWhite);
        }

        private static CxXYZColor SRGBToXYZ(CxRGBColor rgb)
        {
            double red = rgb.R / 255.0;
            double green = rgb.G / 255.0;
            double blue = rgb.B / 255.0;
            // Above 0.04045 the power curve applies; at or below it, the linear segment does. R=10
            // gives 0.0392, so it becomes 0.0392/12.92 = 0.003035. R=255 gives 1.0 and stays 1.0.
            if (red > 0.04045)
            {
                red = Math.Pow((red + 0.055) / 1.055, 2.4);
            }
            else
            {
                red /= 12.92;
            }

            if (green > 0.04045)
            {
                green = Math.Pow((green + 0.055) / 1.055, 2.4);
            }
            else
            {
                green /= 12.92;
            }

            if (blue > 0.04045)
            {
                blue = Math.Pow((blue + 0.055) / 1.055, 2.4);
            }
            else
            {
                blue /= 12.92;
            }

            // Scaling to 0..100 matches D65ReferenceWhite. With all three channels at 1.0, the
            // sums below give X=95.047, Y=100.0 and Z=108.883, which is that white.
            red *= 100d;
            green *= 100d;
            blue *= 100d;
            double x = red * 0.4124564 + green * 0.3575761 + blue * 0.1804375;
            double y = red * 0.2126729 + green * 0.7151522 + blue * 0.072175;
            double z = red * 0.0193339 + green * 0.119192 + blue * 0.9503041;
            return new CxXYZColor(x, y, z);
        }

        private static CxLABColor XYZToLab(CxXYZColor xyz, CxXYZColor referenceWhite)
        {
            // Ratios to the reference white. Ratios above 0.008856 take a cube root; smaller ones
            // use the linear segment. White gives f=1 and Lab (100,0,0). Black gives f=16/116, so
            // L=0.
            double fx = xyz.X / referenceWhite.X;
            double fy = xyz.Y / referenceWhite.Y;
            double fz = xyz.Z / referenceWhite.Z;
            fx = ((!(fx > 0.008856)) ? (7.787 * fx + 16d / 116d) : Math.Pow(fx, 1d / 3d));
            fy = ((!(fy > 0.008856)) ? (7.787 * fy + 16d / 116d) : Math.Pow(fy, 1d / 3d));
            fz = ((!(fz > 0.008856)) ? (7.787 * fz + 16d / 116d) : Math.Pow(fz, 1d / 3d));
            double l = 116d * fy - 16d;
            double a = 500d * (fx - fy);
            double b = 200d * (fy - fz);
            return new CxLABColor(l, a, b);
        }

        /// <summary>
        /// Needs no instance or profile: managed sRGB-to-Lab, then lightness, chroma and hue in
        /// degrees.
        /// </summary>
        public static CxLCHColor transformSRGBColorToCIELCHColorOBS2D65(CxRGBColor rgbColor)
        {
            return LabToLCH(SRGBToLab(rgbColor));
        }

        private static CxLCHColor LabToLCH(CxLABColor color)
        {
            // Atan2 returns radians in (-π, π]. Positive angles convert to degrees directly; the
            // rest become 360 - |degrees|. So a=0, b=10 gives 90, and a=0, b=-10 gives 270. a=5,
            // b=0 gives 0, which is not greater than zero, so it becomes 360.
            double hue = Math.Atan2(color.B, color.A);
            hue = ((!(hue > 0.0)) ? (360d - Math.Abs(hue) / Math.PI * 180.0) : (hue / Math.PI * 180.0));
            // Chroma is the length of (a, b): a=3, b=4 gives 5.
            double c = Math.Sqrt(Math.Pow(color.A, 2.0) + Math.Pow(color.B, 2.0));
            return new CxLCHColor(color.L, c, hue);
        }

        /// <summary>
        /// CIEDE2000 difference between two Lab colors. kL, kC and kH divide the lightness, chroma
        /// and hue terms; GetClosestColor passes 1 for all three. Identical colors give 0.
        /// </summary>
        private static double DeltaE2000(CxLABColor labColor1, CxLABColor labColor2, double kL, double kC, double kH)
        {
            double lBarPrime = (labColor1.L + labColor2.L) / 2.0;
            double c1 = Math.Sqrt(labColor1.A * labColor1.A + labColor1.B * labColor1.B);
            double c2 = Math.Sqrt(labColor2.A * labColor2.A + labColor2.B * labColor2.B);
            double cBar = (c1 + c2) / 2.0;
            // G stretches a' for low-chroma colors. At cBar=0 it is 0.5, so a' = 1.5a. At cBar=25
            // the seventh-power ratio is 0.5, its root is 0.7071 and G is about 0.146.
            double g = (1.0 - Math.Sqrt(Math.Pow(cBar, 7.0) / (Math.Pow(cBar, 7.0) + Math.Pow(25.0, 7.0)))) / 2.0;
            double a1Prime = labColor1.A * (1.0 + g);
            double a2Prime = labColor2.A * (1.0 + g);
            double c1Prime = Math.Sqrt(a1Prime * a1Prime + labColor1.B * labColor1.B);
            double c2Prime = Math.Sqrt(a2Prime * a2Prime + labColor2.B * labColor2.B);
            double cBarPrime = (c1Prime + c2Prime) / 2.0;
            // Hue angles are converted to degrees and shifted into 0..360 so the wrap checks below
            // compare like with like.
            double h1Prime = findAngleRadToDeg(Math.Atan2(labColor1.B, a1Prime));
            if (h1Prime < 0.0)
            {
                h1Prime += 360.0;
            }

            double h2Prime = findAngleRadToDeg(Math.Atan2(labColor2.B, a2Prime));
            if (h2Prime < 0.0)
            {
                h2Prime += 360.0;
            }

            // When the hues are more than 180 degrees apart, 180 is added to their mean. h1=350
            // and h2=10 average 180, which becomes 360, the same direction as 0.
            double hBarPrime = (h1Prime + h2Prime) / 2.0;
            if (Math.Abs(h1Prime - h2Prime) > 180.0)
            {
                hBarPrime += 180.0;
            }

            double t = 1.0 - 0.17 * Math.Cos(findAngleDegToRad(hBarPrime - 30.0)) + 0.24 * Math.Cos(findAngleDegToRad(2.0 * hBarPrime)) + 0.32 * Math.Cos(findAngleDegToRad(3.0 * hBarPrime + 6.0)) - 0.2 * Math.Cos(findAngleDegToRad(4.0 * hBarPrime - 63.0));
            double deltaHPrime;
            // Picks the signed shortest hue step. h1=350, h2=10 gives 10-350+360 = 20. h1=10,
            // h2=350 gives 350-10-360 = -20.
            if (Math.Abs(h2Prime - h1Prime) <= 180.0)
            {
                deltaHPrime = h2Prime - h1Prime;
            }
            else if (Math.Abs(h2Prime - h1Prime) > 180.0 && h2Prime <= h1Prime)
            {
                deltaHPrime = h2Prime - h1Prime + 360.0;
            }
            else
            {
                deltaHPrime = h2Prime - h1Prime - 360.0;
            }

            double deltaLPrime = labColor2.L - labColor1.L;
            double deltaCPrime = c2Prime - c1Prime;
            double deltaBigHPrime = 2.0 * Math.Sqrt(c1Prime * c2Prime) * Math.Sin(findAngleDegToRad(deltaHPrime / 2.0));
            // sL is 1 at mean lightness 50. At 70 it is 1 + 0.015·400/√420 ≈ 1.293.
            double sL = 1.0 + 0.015 * Math.Pow(lBarPrime - 50.0, 2.0) / Math.Sqrt(20.0 + Math.Pow(lBarPrime - 50.0, 2.0));
            double sC = 1.0 + 0.045 * cBarPrime;
            double sH = 1.0 + 0.015 * cBarPrime * t;
            // The rotation term peaks at 30 when the mean hue is 275 and fades with a width of 25
            // degrees. rT scales it by a chroma weight that approaches 2 as chroma grows.
            double deltaTheta = 30.0 * Math.Exp(0.0 - Math.Pow((hBarPrime - 275.0) / 25.0, 2.0));
            double rC = 2.0 * Math.Sqrt(Math.Pow(cBarPrime, 7.0) / (Math.Pow(cBarPrime, 7.0) + Math.Pow(25.0, 7.0)));
            double rT = (0.0 - rC) * Math.Sin(findAngleDegToRad(2.0 * deltaTheta));
            double result = Math.Sqrt(Math.Pow(deltaLPrime / (kL * sL), 2.0) + Math.Pow(deltaCPrime / (kC * sC), 2.0) + Math.Pow(deltaBigHPrime / (kH * sH), 2.0) + rT * (deltaCPrime / (kC * sC)) * (deltaBigHPrime / (kH * sH)));
            return result;
        }

        private static double findAngleDegToRad(double angle)
        {
            return Math.PI * angle / 180.0;
        }

        private static double findAngleRadToDeg(double angle)
        {
            // The factor is 180/π, so Math.PI maps to 180.
            return angle * 57.29577951308232;
        }

        /// <summary>
        /// Converts rawRGB to Lab with the managed sRGB math, not an ICC transform, and measures
        /// each lookup's LabProfiled with CIEDE2000. Only distances strictly under 5.0 are kept.
        /// Distances 3.2, 1.4, 4.9 and 5.0 leave three candidates, and the 1.4 entry is returned.
        /// </summary>
        public static Tuple<double, ColorLookup> GetClosestColor(CxRGBColor rawRGB, List<ColorLookup> colorsLookup)
        {
            List<Tuple<double, ColorLookup>> list = new List<Tuple<double, ColorLookup>>();
            CxLABColor labColor = SRGBToLab(rawRGB);
            foreach (ColorLookup lookup in colorsLookup)
            {
                double distance = DeltaE2000(labColor, lookup.LabProfiled, 1.0, 1.0, 1.0);

                if (distance < 5.0)
                {
                    Tuple<double, ColorLookup> candidate = new Tuple<double, ColorLookup>(distance, lookup);
                    list.Add(candidate);
                }
            }

            if (list.Count > 0)
            {
                // List.Sort is not stable, so which of two equal-distance entries comes first is
                // unspecified.
                list.Sort((Tuple<double, ColorLookup> tuple1, Tuple<double, ColorLookup> tuple2) => tuple1.Item1.CompareTo(tuple2.Item1));
                return list.First();
            }

            // When nothing falls under 5.0, including an empty list, the result is distance -1.0
            // paired with a ColorLookup built from a fixed string. Callers can therefore test
            // Item1 < 0.
            return new Tuple<double, ColorLookup>(-1.0, new ColorLookup("0.00;0.00;0.00;0.00;0.00;0.00;0.00;0.00;0.00"));
        }
    }
}
