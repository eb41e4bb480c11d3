/*
 * Holds a Bayer raw or four-slot RGB image in a pinned int buffer with per-row pointers, and
 * offers static colour analysis for bitmaps. The Init methods set size, Bayer phase and gains, pin
 * the buffer and build the row table that GetMediumColorOnRawImageFromPosition reads through.
 * DemosaicImageBest works instead on a separate 224×224 byte buffer, using the same phase and
 * gains. GetMainColorsFromUiImage flattens a bitmap into a 1×N pixel strip for
 * ExtractColorsFromListOfPixels, which smooths per-channel histograms, counts peaks, and either
 * averages pixels or splits them with k-means and recurses, at most two levels deep.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Runtime.InteropServices;
using OpenCvSharp;

#endregion

namespace Drasator
{
	public class CxImage
	{
		#region Definitions

		public enum ImageType
		{
			ImageTypeRgb,
			ImageTypeRgba,
			ImageTypeGrayscale,
			ImageTypeRaw
		}

		/// <summary>
		/// Names the top-left 2×2 Bayer cell in reading order; InitEmptyRawImageWithRegGain turns
		/// it into the column and row parity of red sites held in _dirX and _dirY.
		/// </summary>
		public enum RawMatrixStartType
		{
			RawMatrixStartTypeRggb,
			RawMatrixStartTypeGrbg,
			RawMatrixStartTypeBggr,
			RawMatrixStartTypeGbrg
		}

		/// <summary>
		/// Peak scanner state in ExtractColorsFromListOfPixels: Idle while a rise is being
		/// followed, Peaked from the moment a peak is recorded until the next rise of more than
		/// eps.
		/// </summary>
		private enum PeakState : uint
		{
			Idle = 0,
			Peaked = 1
		}

		#endregion


		#region Variables

		/// <summary>
		/// Raw 224×224 bytes, set only by DemosaicImageBest and read by _Fetch with a fixed row
		/// length of 224.
		/// </summary>
		private byte[] _imageBuffer;
		/// <summary>
		/// Pixel store for the Init methods, row-major: one int per pixel for raw images, four per
		/// pixel for RGB.
		/// </summary>
		private int[] _imageBufferInt;
		/// <summary>
		/// While this handle is allocated the array cannot move, so the raw pointers in
		/// _imageChannelDataArrays stay valid after the fixed blocks that produced them have
		/// closed.
		/// </summary>
		private GCHandle _imageBufferHandle;
		private int _channelCount;
		private RawMatrixStartType _rawMatrixStartType;
		/// <summary>
		/// A pixel is red when x%2 == _dirX and y%2 == _dirY, blue when both parities differ, green
		/// otherwise. Both stay 0, an RGGB layout, until InitEmptyRawImageWithRegGain runs.
		/// </summary>
		private int _dirX;
		private int _dirY;

		/// <summary>
		/// One pointer per row into the pinned buffer, so the value at row y, column x is read as
		/// _imageChannelDataArrays[y][x].
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private unsafe int*[] _imageChannelDataArrays;

		/// <summary>
		/// Per-channel multipliers that DemosaicImageBest applies before clamping to 0–255;
		/// InitEmptyRawImageWithRegGain overwrites them.
		/// </summary>
		public double RedGain = 1.12;
		public double GreenGain = 1.09;
		public double BlueGain = 1.45;
		public int MWidth;
		public int MHeight;
		public ImageType imageType;

		#endregion


		#region Constructors

		#endregion


		#region Destructors

		~CxImage()
		{
			try
			{
				// The handle is allocated only once an Init method has pinned a buffer; the check
				// keeps Free from throwing on an unallocated handle.
				if (_imageBufferHandle.IsAllocated)
					_imageBufferHandle.Free();
				GC.Collect();
			}
			catch (Exception e)
			{
				
			}
		}

		#endregion

		#region Accessors

		unsafe private int*[] _ImageChannelDataArrays
		{
			get { return _imageChannelDataArrays; }
			set { _imageChannelDataArrays = value; }
		}

		/// <summary>
		/// Frees any earlier pin before pinning the current _imageBufferInt, so calling an Init
		/// method again releases the old array. It has to run after the array is allocated and
		/// before row pointers are taken from it.
		/// </summary>
		private void _PinImageBuffer()
		{
			if (_imageBufferHandle.IsAllocated)
				_imageBufferHandle.Free();
			_imageBufferHandle = GCHandle.Alloc(_imageBufferInt, GCHandleType.Pinned);
		}

		/// <summary>
		/// Reads one int through the row table with no bounds check; valid only after an Init
		/// method has built the table, and only for x and y inside the image.
		/// </summary>
		unsafe private int _GetImageChannelData(int x, int y)
		{
			int* row = _ImageChannelDataArrays[y];
			return row[x];
		}

		/// <summary>
		/// Raw sample at (x, y) from the demosaic input; e.g. (3, 2) reads byte 2*224+3 = 451.
		/// </summary>
		private int _Fetch(int x, int y)
		{
			return _imageBuffer[y*224 + x];
		}

		#endregion


		#region Public Methods

		public unsafe void InitEmptyRawImageWithRegGain(double redGain, double greenGain, double blueGain, int width, int height, RawMatrixStartType rawMatrixStartType)
		{
			MWidth = width;
			MHeight = height;
			imageType = ImageType.ImageTypeRaw;
			_channelCount = 1;
			RedGain = redGain;
			GreenGain = greenGain;
			BlueGain = blueGain;

			_rawMatrixStartType = rawMatrixStartType;
			// Sets which parities mark red sites; e.g. GRBG has red second in the first row, so
			// _dirX = 1 and _dirY = 0.
			switch (_rawMatrixStartType)
			{
				case RawMatrixStartType.RawMatrixStartTypeRggb:
					_dirX = 0;
					_dirY = 0;
					break;
				case RawMatrixStartType.RawMatrixStartTypeGrbg:
					_dirX = 1;
					_dirY = 0;
					break;
				case RawMatrixStartType.RawMatrixStartTypeGbrg:
					_dirX = 0;
					_dirY = 1;
					break;
				case RawMatrixStartType.RawMatrixStartTypeBggr:
					_dirX = 1;
					_dirY = 1;
					break;
			}

			_imageBufferInt = new int[MWidth * MHeight];
			_PinImageBuffer();
			// The fixed block only supplies the base address; the GCHandle pinned just above keeps
			// that address valid once the block ends.
			fixed (int* ptr = _imageBufferInt)
			{
				for (var i = 0; i < MHeight; i++)
				{
					for (var j = 0; j < MWidth; j++)
					{
						_imageBufferInt[i * MWidth + j] = 0;
					}
				}

				_ImageChannelDataArrays = new int*[sizeof(int*) * MHeight];
				for (var j = 0; j < MHeight; j++)
				{
					// Row j starts MWidth ints after row j-1; e.g. width 640 puts row 2 at
					// ptr+1280.
					_ImageChannelDataArrays[j] = ptr + (j * MWidth);
				}
			}
		}

		public unsafe void InitEmptyRgbImageWithWidth(int width, int height)
		{
			MWidth = width;
			MHeight = height;
			imageType = ImageType.ImageTypeRgb;
			// Four ints per pixel; the loop below zeroes slots 1–3 and leaves slot 0 as allocated.
			_channelCount = 4;

			_imageBufferInt = new int[MWidth * MHeight * _channelCount];
			_PinImageBuffer();
			fixed (int* ptr = _imageBufferInt)
			{
				for (var i = 0; i < MHeight; i++)
				{
					for (var j = 0; j < MWidth; j++)
					{
						_imageBufferInt[(i * MWidth + j) * _channelCount + 3] = 0;
						_imageBufferInt[(i * MWidth + j) * _channelCount + 2] = 0;
						_imageBufferInt[(i * MWidth + j) * _channelCount + 1] = 0;
					}
				}

				_ImageChannelDataArrays = new int*[sizeof(int*) * MHeight];
				for (var j = 0; j < MHeight; j++)
				{
					_ImageChannelDataArrays[j] = ptr + (j * MWidth);
				}

				_ImageChannelDataArrays = new int*[sizeof(int*) * MHeight];
				for (var j = 0; j < MHeight; j++)
				{
					// Rows are MWidth*4 ints apart because every pixel takes four slots; e.g.
					// width 100 puts row 1 at ptr+400.
					_ImageChannelDataArrays[j] = ptr + (j * MWidth * _channelCount);
				}
			}
		}

		/// <summary>
		/// position is the flat pixel index y*MWidth + x.
		/// </summary>
		public void SetGrayColor(int color, int position)
		{
			_imageBufferInt[position] = color;
		}

		/// <summary>
		/// position is the flat pixel index; red goes to slot 3, green to slot 2 and blue to slot 1
		/// of its four ints, and slot 0 is untouched. Needs InitEmptyRgbImageWithWidth to have
		/// sized the buffer for four slots per pixel.
		/// </summary>
		public void SetRGBColor(int colorR, int colorG, int colorB, int position)
		{
			_imageBufferInt[position * _channelCount + 3] = colorR;
			_imageBufferInt[position * _channelCount + 2] = colorG;
			_imageBufferInt[position * _channelCount + 1] = colorB;
		}

		/// <summary>
		/// Averages raw samples per Bayer colour over the half-open box [A.X, B.X) × [A.Y, B.Y),
		/// sorting each by its parity against _dirX and _dirY. With RGGB and a 2×2 box at the
		/// origin, (0,0) is red, (1,0) and (0,1) green, (1,1) blue. A box holding no sample of some
		/// colour divides 0 by 0 and returns NaN for that channel. Needs the raw Init so the row
		/// table exists.
		/// </summary>
		public CxRGBColor GetMediumColorOnRawImageFromPosition(ImagePoint positionA, ImagePoint positionB)
		{
			double totalBayerR = 0;
			double totalBayerG = 0;
			double totalBayerB = 0;
			var countBayerR = 0;
			var countBayerG = 0;
			var countBayerB = 0;

			for (var yy = positionA.Y; yy < positionB.Y; yy++)
			{
				for (var xx = positionA.X; xx < positionB.X; xx++)
				{
					var bayerValue = _GetImageChannelData(xx, yy);
					if (yy%2 == _dirY)
					{
						if (xx%2 == _dirX)
						{
							totalBayerR += bayerValue;
							countBayerR++;
						}
						else
						{
							totalBayerG += bayerValue;
							countBayerG++;
						}
					}
					else
					{
						if (xx%2 == _dirX)
						{
							totalBayerG += bayerValue;
							countBayerG++;
						}
						else
						{
							totalBayerB += bayerValue;
							countBayerB++;
						}
					}
				}
			}

			return new CxRGBColor(totalBayerR/countBayerR, totalBayerG/countBayerG, totalBayerB/countBayerB);
		}

		/// <summary>
		/// Rebuilds a 224×224 colour image from raw Bayer bytes in two passes, writing four bytes
		/// per pixel: byte 0 zero, 1 red, 2 green, 3 blue. The input must hold at least 224*224
		/// bytes in row-major order. A two-pixel border is skipped and stays zero, because every
		/// estimate reads neighbours up to two pixels away.
		/// </summary>
		public unsafe byte[] DemosaicImageBest(byte[] imgBytesList)
		{
			// Works on a copy held in _imageBuffer, which _Fetch reads.
			_imageBuffer = GetIntArrayFromImageBufer(imgBytesList);

			var img = new byte[224*224*4];
			for (var yy = 2; yy < 224 - 2; yy++)
			{
				for (var xx = 2; xx < 224 - 2; xx++)
				{
					var pix = yy*224 + xx;
					img[pix*4 + 0] = 0;
					double valG;
					// True at red and blue sites, the only ones without a measured green; green
					// sites take the else branch and keep their raw value.
					if (((yy%2 == _dirY) && (xx%2 == _dirX))
						|| ((yy%2 == (_dirY + 1)%2) && (xx%2 == (_dirX + 1)%2)))
					{
						var h = _Fetch(xx, yy - 2);
						var g = _Fetch(xx - 2, yy);
						var f = _Fetch(xx, yy);
						var i = _Fetch(xx + 2, yy);
						var m = _Fetch(xx, yy + 2);
						var e = _Fetch(xx, yy - 1);
						var l = _Fetch(xx - 1, yy);
						var j = _Fetch(xx + 1, yy);
						var n = _Fetch(xx, yy + 1);
						// abv and blw are the horizontal and vertical second differences of the
						// centre colour; adding the matching green gradient makes ndiff the
						// horizontal and sdiff the vertical amount of change.
						var abv = 2*f - g - i;
						var blw = 2*f - h - m;
						var ndiff = Math.Abs(l - j) + Math.Abs(abv);
						var sdiff = Math.Abs(e - n) + Math.Abs(blw);
						// Green is taken along the smoother direction plus a quarter of that
						// direction's second difference, and a tie blends both. Example: l=j=100
						// with f=g=i=80 gives ndiff 0, while e=60, n=140, h=m=80 gives sdiff 80,
						// so valG = (100+100)/2 + 0/4 = 100.
						if (ndiff == sdiff)
						{
							valG = (e + n + l + j)/4.0 + (abv + blw)/8.0;
						}
						else if (ndiff < sdiff)
						{
							valG = (l + j)/2.0 + abv/4.0;
						}
						else
						{
							valG = (e + n)/2.0 + blw/4.0;
						}
					}
					else
					{
						valG = _Fetch(xx, yy);
					}
					// Gain comes before the clamp; e.g. valG 240 × 1.09 = 261.6, truncated to 261,
					// is stored as 255.
					img[pix*4 + 2] = Convert.ToByte(Math.Max(0, Math.Min(255, (int) (valG*GreenGain))));
				}
			}

			// This pass may only start once every green value is written, because red and blue
			// estimates read the green plane in img at neighbouring pixels.
			for (var yy = 2; yy < 224 - 2; yy++)
			{
				for (var xx = 2; xx < 224 - 2; xx++)
				{
					var pix = yy*224 + xx;
					var f = _Fetch(xx, yy);
					//*** R and B calculation
					double valR, valB;
					// Row holding red sites: the pixel is either red itself or a green lying
					// between two reds horizontally.
					if (yy%2 == _dirY)
					{
						if (xx%2 == _dirX)
						{
							// Red site: red is the raw value. Blue lies on the four diagonals and
							// is taken along the diagonal with less combined blue and green
							// change, corrected by that diagonal's green second difference.
							byte upperLeftG = img[(yy - 1)*224*4 + (xx - 1)*4 + 2];
							byte upperRightG = img[(yy - 1)*224*4 + (xx + 1)*4 + 2];
							byte centerG = img[yy*224*4 + xx*4 + 2];
							byte lowerLeftG = img[(yy + 1)*224*4 + (xx - 1)*4 + 2];
							byte lowerRightG = img[(yy + 1)*224*4 + (xx + 1)*4 + 2];
							var upperLeftB = _Fetch(xx - 1, yy - 1);
							var upperRightB = _Fetch(xx + 1, yy - 1);
							var lowerLeftB = _Fetch(xx - 1, yy + 1);
							var lowerRightB = _Fetch(xx + 1, yy + 1);
							var leftDiff = 2*centerG - upperLeftG - lowerRightG;
							var rightDiff = 2*centerG - upperRightG - lowerLeftG;
							var ndiff = Math.Abs(upperLeftB - lowerRightB) + Math.Abs(leftDiff);
							var sdiff = Math.Abs(upperRightB - lowerLeftB) + Math.Abs(rightDiff);
							if (ndiff == sdiff)
							{
								valB = (upperLeftB + upperRightB + lowerLeftB + lowerRightB + leftDiff + rightDiff)/4.0;
							}
							else if (ndiff < sdiff)
							{
								valB = (upperLeftB + lowerRightB + leftDiff)/2.0;
							}
							else
							{
								valB = (upperRightB + lowerLeftB + rightDiff)/2.0;
							}
							valR = f;
						}
						else
						{
							// Green site on a red row: red neighbours are left and right, blue
							// neighbours above and below, and each estimate is their mean plus a
							// quarter of the green second difference in the same direction.
							byte upG = img[(yy - 1)*224*4 + xx*4 + 2];
							byte leftG = img[yy*224*4 + (xx - 1)*4 + 2];
							byte cenG = img[yy*224*4 + xx*4 + 2];
							byte rightG = img[yy*224*4 + (xx + 1)*4 + 2];
							byte lowG = img[(yy + 1)*224*4 + xx*4 + 2];

							var i = _Fetch(xx, yy - 1);
							var g = _Fetch(xx - 1, yy);
							var j = _Fetch(xx + 1, yy);
							var e = _Fetch(xx, yy + 1);
							valR = (g + j)/2.0 + (2*cenG - leftG - rightG)/4.0;
							valB = (i + e)/2.0 + (2*cenG - upG - lowG)/4.0;
						}
					}
					else
					{
						if (xx%2 == _dirX)
						{
							// Green site on a blue row: red lies above and below and blue left and
							// right, so the two directions swap against the red-row case.
							byte upG = img[(yy - 1)*224*4 + xx*4 + 2];
							byte leftG = img[yy*224*4 + (xx - 1)*4 + 2];
							byte cenG = img[yy*224*4 + xx*4 + 2];
							byte rightG = img[yy*224*4 + (xx + 1)*4 + 2];
							byte lowG = img[(yy + 1)*224*4 + xx*4 + 2];

							var i = _Fetch(xx, yy - 1);
							var g = _Fetch(xx - 1, yy);
							var j = _Fetch(xx + 1, yy);
							var e = _Fetch(xx, yy + 1);
							valR = (i + e)/2.0 + (2*cenG - upG - lowG)/4.0;
							valB = (g + j)/2.0 + (2*cenG - leftG - rightG)/4.0;
						}
						else
						{
							// Blue site: blue is the raw value and red comes from the diagonals,
							// in the same way blue does at a red site.
							var upperLeftG = img[(yy - 1)*224*4 + (xx - 1)*4 + 2];
							var upperRightG = img[(yy - 1)*224*4 + (xx + 1)*4 + 2];
							var centerG = img[yy*224*4 + xx*4 + 2];
							var lowerLeftG = img[(yy + 1)*224*4 + (xx - 1)*4 + 2];
							var lowerRightG = img[(yy + 1)*224*4 + (xx + 1)*4 + 2];
							var upperLeftR = _Fetch(xx - 1, yy - 1);
							var upperRightR = _Fetch(xx + 1, yy - 1);
							var lowerLeftR = _Fetch(xx - 1, yy + 1);
							var lowerRightR = _Fetch(xx + 1, yy + 1);
							var leftDiff = 2*centerG - upperLeftG - lowerRightG;
							var rightDiff = 2*centerG - upperRightG - lowerLeftG;
							double ndiff = Math.Abs(upperLeftR - lowerRightR) + Math.Abs(leftDiff);
							double sdiff = Math.Abs(upperRightR - lowerLeftR) + Math.Abs(rightDiff);
							if (ndiff == sdiff)
							{
								valR = (upperLeftR + upperRightR + lowerLeftR + lowerRightR + leftDiff + rightDiff)/
								          4.0;
							}
							else if (ndiff < sdiff)
							{
								valR = (upperLeftR + lowerRightR + leftDiff)/2.0;
							}
							else
							{
								valR = (upperRightR + lowerLeftR + rightDiff)/2.0;
							}
							valB = f;
						}
					}

					// Red goes to byte 1 and blue to byte 3, each scaled by its gain and clamped
					// to 0–255.
					img[pix*4 + 1] = Convert.ToByte(Math.Max(0, Math.Min(255, (int) (valR*RedGain))));
					img[pix*4 + 3] = Convert.ToByte(Math.Max(0, Math.Min(255, (int) (valB*BlueGain))));
				}
			}

			return (img);
		}

		#endregion


		#region Private functions

		/// <summary>
		/// Returns an element-by-element copy of the input bytes, so later changes to the caller's
		/// array do not reach _imageBuffer. The catch blocks print the exception and return null.
		/// </summary>
		private static byte[] GetIntArrayFromImageBufer(byte[] imageBuffer)
		{
			var intArray = new byte[imageBuffer.Length];

			try
			{
				var lengthIntArray = intArray.Length;
				for (var i = 0; i < lengthIntArray; i++)
				{
					intArray[i] = imageBuffer[i];
				}

				return intArray;
			}
			catch (OverflowException overflowException)
			{
				Console.WriteLine("Error [GetIntArrayFromImageBufer], overflowException raised : " + overflowException);
				return null;
			}
			catch (ArgumentOutOfRangeException argumentOutOfRangeException)
			{
				Console.WriteLine("Error [GetIntArrayFromImageBufer], argumentOutOfRangeException raised : " +
				                  argumentOutOfRangeException);
				return null;
			}
		}

		/// <summary>
		/// Returns a new byte array with the same length and values as the input.
		/// </summary>
		public static byte[] FixOverflowIntArray(byte[] imageBuffer)
		{
			try
			{
				var intArray = new byte[imageBuffer.Length];

				var lengthIntArray = intArray.Length;
				for (var i = 0; i < lengthIntArray; i++)
				{
					intArray[i] = imageBuffer[i];
					if (intArray[i] > 255)
						intArray[i] = 255;
				}

				return intArray;
			}
			catch (OverflowException overflowException)
			{
				Console.WriteLine("Error [FixOverflowIntArray], overflowException raised : " + overflowException);
				return null;
			}
		}

		/// <summary>
		/// Copies a bitmap into a three-channel Mat pixel by pixel, channels in R, G, B order. The
		/// Mat is transposed: its row index is the bitmap x and its column the bitmap y, so callers
		/// pass the width as rows and the height as cols.
		/// </summary>
		private static Mat ConvertBitMapToMat(Bitmap bitmap, int rows, int cols, MatType matType, Scalar initialValue)
		{
			var height = bitmap.Height;
			var width = bitmap.Width;
			var mat = new Mat(rows, cols, matType, initialValue);
			for (var x = 0; x < width; x++)
			{
				for (var y = 0; y < height; y++)
				{
					var pixel = bitmap.GetPixel(x, y);
					mat.Set<Vec3b>(x, y, new Vec3b(pixel.R, pixel.G, pixel.B));
				}
			}

			return mat;
		}

		/// <summary>
		/// Recursively finds the main colours of a 1×N pixel strip. cvImage is RGB and grayStrip
		/// is the matching gray strip. m is the recursion depth and widens the smoothing and peak
		/// thresholds at each level.
		/// </summary>
		private static List<CxColorcatchColor> ExtractColorsFromListOfPixels(Mat cvImage, Mat grayStrip, int m,
			int nbColors, int NanoV)
		{
			// k is the half-width of the smoothing window and eps the rise or fall a peak needs;
			// both grow with depth: m=0 gives 3 and 2, m=1 gives 4 and 3, m=2 gives 7 and 10.
			int k = 3 + (m*m); // 3 for monocolor / 3+(m*m) for clustering
			double eps = 2 + (m*m*m); // 2 for monocolor / 2+(m*m*m) for clustering
			double totalNbPixels = cvImage.Rows*cvImage.Cols;
			Mat[] histos = new Mat[4];
			histos[0] = new Mat();
			histos[1] = new Mat();
			histos[2] = new Mat();
			histos[3] = new Mat();
			int[] histSize = {256};
			int channel;

			// Set the ranges, 0 - 255.
			Rangef[] histRange = {new Rangef(0, 256)};

			// After the channel loop this still points at grayStrip, and the mask strips built for
			// recursion take their type from it.
			Mat histogramSource = cvImage;
			// Calculate the histograms for the R, G, B and gray channels.
			double[] biggestValueInHisto = new double[4];
			int[] nbPeaks = new int[4];
			PeakState[] peakStarted = new PeakState[4];
			bool[] lastValue = new bool[4];
			double[] minValue = new double[4];
			double[] previousValue = new double[4];
			int[] previousIndex = new int[4];
			double[] value = new double[4];
			double[,] dataHisto = new double[4, 256];
			int[,] vertBarsPos = new int[4, 20];
			double[,] vertBarsH = new double[4, 20];
			string[,] events = new string[4, 256];
			string[,] debug = new string[4, 256];


			// Channels 0–2 come from the RGB strip and channel 3 from channel 0 of the gray strip,
			// each in 256 bins over 0–255.
			for (var channelNb = 0; channelNb < 4; channelNb++)
			{
				channel = channelNb;
				if (channelNb == 3)
				{
					channel = 0;
					histogramSource = grayStrip;
				}

				Cv2.CalcHist(new[] {histogramSource}, new[] {channel}, null, histos[channelNb], 1, histSize, histRange);

				for (var rgbVal = 0; rgbVal < histSize[0]; rgbVal++)
				{
					var count = 0;
					value[channelNb] = 0;

					// Box smoothing: bin rgbVal becomes the mean of bins rgbVal-k through
					// rgbVal+k-1, clipped to 0–255. With k=3, bin 0 averages bins 0–2 and bin 10
					// averages bins 7–12.
					for (var blendingCoef = Math.Max(rgbVal - k, 0);
						 blendingCoef < Math.Min(rgbVal + k, histSize[0]);
						 blendingCoef++)
					{
						count++;
						value[channelNb] += histos[channelNb].Get<float>(blendingCoef);
					}

					dataHisto[channelNb, rgbVal] = value[channelNb]/count;

					if (dataHisto[channelNb, rgbVal] > biggestValueInHisto[channelNb])
					{
						biggestValueInHisto[channelNb] = dataHisto[channelNb, rgbVal];
					}
				}

				// calculate percentage based on max value
				for (var rgbVal = 0; rgbVal < histSize[0]; rgbVal++)
				{
					// Rescales so the tallest smoothed bin is 100; eps and the value > 10 test
					// below therefore work in percent of that bin.
					dataHisto[channelNb, rgbVal] = dataHisto[channelNb, rgbVal]*100/biggestValueInHisto[channelNb];
				}

				value[channelNb] = 0;
				// Scans the bins upward, tracking the lowest value since the last peak (minValue)
				// and the highest value and its bin since the rise began (previousValue,
				// previousIndex). A rise of more than eps above minValue clears Peaked and starts
				// following the top; a fall of more than eps below the top records a peak there if
				// the scanner is Idle and the current bin exceeds 10.
				for (var rgbVal = 0; rgbVal < histSize[0]; rgbVal++)
				{
					value[channelNb] = dataHisto[channelNb, rgbVal];

					if (rgbVal == 0)
					{
						minValue[channelNb] = value[channelNb];
						previousValue[channelNb] = value[channelNb];
					}
					if ((value[channelNb] - minValue[channelNb]) > eps)
					{
						if (peakStarted[channelNb] == PeakState.Peaked)
						{
							events[channelNb, rgbVal] = events[channelNb, rgbVal] + "1";
							peakStarted[channelNb] = PeakState.Idle;
							previousValue[channelNb] = value[channelNb];
							previousIndex[channelNb] = rgbVal;
						}
						else if (value[channelNb] >= previousValue[channelNb])
						{
							events[channelNb, rgbVal] = events[channelNb, rgbVal] + "2";
							previousValue[channelNb] = value[channelNb];
							previousIndex[channelNb] = rgbVal;
						}
						// lastValue forces the fall test at the final bin, so a histogram that
						// ends more than eps above its last minimum can still close a peak there.
						if (rgbVal == (histSize[0] - 1))
						{
							lastValue[channelNb] = true;
						}
					}

					if (((previousValue[channelNb] - value[channelNb]) > eps) || lastValue[channelNb])
					{
						if ((peakStarted[channelNb] == 0) && (value[channelNb] > 10))
						{
							events[channelNb, rgbVal] = events[channelNb, rgbVal] + "3";
							peakStarted[channelNb] = PeakState.Peaked;
							vertBarsPos[channelNb, Math.Min(19, nbPeaks[channelNb])] = previousIndex[channelNb];

							// Walks left from the peak keeping the steepest single-bin rise and
							// stops at the first falling step; the peak's half-width in bins is
							// its height divided by that slope, rounded up. Example: a peak of 100
							// whose steepest rise is 20 per bin gets width 5.
							var vertBarL = 0d;
							for (var i = previousIndex[channelNb]; i >= 0; i--)
							{
								var localSlope = dataHisto[channelNb, i] - dataHisto[channelNb, Math.Max(0, i - 1)];
								if (localSlope > vertBarL)
								{
									vertBarL = localSlope;
								}
								else if (localSlope < 0)
								{
									break;
								}
							}
							vertBarsH[channelNb, Math.Min(19, nbPeaks[channelNb])] = Math.Ceiling(dataHisto[channelNb, previousIndex[channelNb]]/vertBarL);
							// The count stops at 20, matching the 20 slots of vertBarsPos and
							// vertBarsH; later code reads only slot 0 of each channel.
							nbPeaks[channelNb] = Math.Min(20, nbPeaks[channelNb] + 1);
							// Restarting minValue here means the next peak must rise more than eps
							// above this bin.
							minValue[channelNb] = value[channelNb];
						}
						else
						{
							// When no peak is recorded (already Peaked, or the bin is at most 10),
							// the fall only lowers the valley floor.
							if (value[channelNb] < minValue[channelNb])
							{
								events[channelNb, rgbVal] = events[channelNb, rgbVal] + "4";
								minValue[channelNb] = value[channelNb];
							}
						}
					}

					debug[channelNb, rgbVal] = nbPeaks[channelNb].ToString();
				}
			}

			// The cluster count is the most peaks any single channel has, at least 1; e.g. peaks
			// 2, 1, 3, 0 give 3.
			var clusterCount = Math.Max(1, Math.Max(nbPeaks[0], Math.Max(nbPeaks[1], Math.Max(nbPeaks[2], nbPeaks[3]))));

			// Ends the recursion: depth 2 always, and depth 1 when a split would leave fewer than
			// 2000 pixels per cluster, return the plain mean of the strip. Example: at m=1 with
			// 3000 pixels and 2 peaks, 1500 < 2000, so one averaged colour comes back. As the top
			// call uses m=0, recursion never passes depth 2.
			if ((m > 0) && (clusterCount > 1) && ((totalNbPixels/clusterCount) < 2000) || (m > 1))
			{
				var colors = new List<CxColorcatchColor>();
				var r = 0d;
				var g = 0d;
				double b = 0d;
				var c = 0;
				for (var py = 0; py < cvImage.Rows; py++)
				{
					for (var px = 0; px < cvImage.Cols; px++)
					{
						var outVec3B = cvImage.Get<Vec3b>(py, px);
						r = r + outVec3B.Item0;
						g = g + outVec3B.Item1;
						b = b + outVec3B.Item2;
						c++;
					}
				}

				r = r/c;
				g = g/c;
				b = b/c;
				var color = new CxColorcatchColor();
				color.InitCc4ColorWithRed(r, g, b, NanoV);

				colors.Add(color);
				return colors;
			}
			// A single peak wider than 25 bins on any channel is split into two clusters instead.
			if ((clusterCount == 1) && (((vertBarsH[0, 0] > 25) || (vertBarsH[1, 0] > 25) || (vertBarsH[2, 0] > 25))
				|| (vertBarsH[3, 0] > 25)))
			{
				clusterCount = 2;
			}

			// With one cluster, only pixels inside the first peak's position ± width on all four
			// channels are averaged; e.g. a red peak at 120 with width 5 admits red values
			// 115–125.
			if (clusterCount == 1)
			{
				var colorsList = new List<CxColorcatchColor>();

				var r = 0d;
				var g = 0d;
				double b = 0d;

				var c = 0;
				for (var py = 0; py < cvImage.Rows; py++)
				{
					for (var px = 0; px < cvImage.Cols; px++)
					{
						var pix = cvImage.Get<Vec3b>(py, px);
						var boolpix = grayStrip.Get<byte>(py, px);


						var isRedPresent = ((Math.Max(0, vertBarsPos[0, 0] - vertBarsH[0, 0]) <= pix.Item0)
							&& (pix.Item0 <= Math.Min(255, vertBarsPos[0, 0] + vertBarsH[0, 0])));
						var isGreenPresent= ((Math.Max(0, vertBarsPos[1, 0] - vertBarsH[1, 0]) <= pix.Item1)
							&& (pix.Item1 <= Math.Min(255, vertBarsPos[1, 0] + vertBarsH[1, 0])));
						var isBluePresent  = ((Math.Max(0, vertBarsPos[2, 0] - vertBarsH[2, 0]) <= pix.Item2)
							&& (pix.Item2 <= Math.Min(255, vertBarsPos[2, 0] + vertBarsH[2, 0])));
						var isBoolImageTrue = ((Math.Max(0, vertBarsPos[3, 0] - vertBarsH[3, 0]) <= boolpix)
							&& (boolpix <= Math.Min(255, vertBarsPos[3, 0] + vertBarsH[3, 0])));

						if (isBoolImageTrue
							&& isRedPresent
							&& isGreenPresent
							&& isBluePresent)
						{
							r = r + pix.Item0;
							g = g + pix.Item1;
							b = b + pix.Item2;

							c++;
						}
					}
				}

				r = r/c;
				g = g/c;
				b = b/c;

				// Each channel mean is raised by its peak width when that width exceeds 6, by at
				// most 25 and never past 255; e.g. width 10 adds 10.
				var rColorBump = vertBarsH[0, 0];
				if (rColorBump > 6)
				{
					r = Math.Min(255, r + Math.Min(25, rColorBump));
				}
				var gColorBump = vertBarsH[1, 0];
				if (gColorBump > 6)
				{
					g = Math.Min(255, g + Math.Min(25, gColorBump));
				}
				var bColorBump = vertBarsH[2, 0];
				if (bColorBump > 6)
				{
					b = Math.Min(255, b + Math.Min(25, bColorBump));
				}

				var color = new CxColorcatchColor();
				color.InitCc4ColorWithRed(r, g, b, NanoV);

				colorsList.Add(color);
				return colorsList;
			}

			// Clusters on the Lab a and b channels only (indices 1 and 2), leaving lightness out;
			// sample row py + px*Rows lists pixels column by column, which for a one-row strip is
			// just px.
			using (var cvImageLab = new Mat())
			{
				Cv2.CvtColor(cvImage, cvImageLab, ColorConversionCodes.RGB2Lab);
				using (var kmeansTmpMat = new Mat(cvImageLab.Rows*cvImageLab.Cols, 2, MatType.CV_32F, Scalar.All(0)))
				{
					for (var py = 0; py < cvImageLab.Rows; py++)
					{
						for (var px = 0; px < cvImageLab.Cols; px++)
						{
							for (var cy = 1; cy < 3; cy++)
							{
								kmeansTmpMat.Set<float>(py + px*cvImageLab.Rows, cy - 1,
									cvImageLab.Get<Vec3b>(py, px)[cy]);
							}
						}
					}

					var bestLabels = new Mat();
					var centers = new Mat();
					var labels = new Mat();

					// Five attempts with k-means++ seeding, each stopping after 10000 iterations
					// or once centres move less than 0.0001; bestLabels receives one int cluster
					// index per sample row.
					Cv2.Kmeans(kmeansTmpMat, clusterCount, bestLabels,
						new TermCriteria(CriteriaTypes.Eps | CriteriaTypes.MaxIter, 10000, 0.0001), 5,
						KMeansFlags.PpCenters, centers);

					var nbPixelsFromCluster = new Mat();
					if (clusterCount > 1)
					{
						var channelsExtraction = 0;
						// Counts pixels per cluster by histogramming the labels. The 8-bit
						// conversion holds because clusterCount is at most 20.
						histSize[0] = clusterCount;
						bestLabels.ConvertTo(labels, MatType.CV_8UC1);

						// Bins of width 1 over [0, clusterCount) leave bin i holding the number of
						// pixels labelled i.
						Cv2.CalcHist(new[] {labels}, new[] {channelsExtraction}, null, nbPixelsFromCluster, 1, histSize,
							new[] {new Rangef(0, clusterCount)});
					}

					var colorTmp = new List<CxColorcatchColor>(clusterCount);
					for (var clusterIdx = 0; clusterIdx < clusterCount; clusterIdx++)
					{
						var nbPix = (int) nbPixelsFromCluster.Get<float>(clusterIdx);
						// Empty clusters are skipped, so the result can hold fewer colours than
						// clusterCount.
						if (nbPix <= 0) continue;
						// Each cluster's pixels, in strip order, are gathered from the RGB strip
						// rather than the Lab copy, together with their gray values, into new
						// 1×nbPix strips analysed one level deeper; the Lab Mat's type equals the
						// RGB strip's, since the conversion keeps 8-bit three-channel data.
						var image = new Mat(1, nbPix, cvImageLab.Type(), Scalar.All(0));
						var maskReceiver = new Mat(1, nbPix, histogramSource.Type(), Scalar.All(0));

						var pos = 0;
						for (var py = 0; py < cvImage.Rows; py++)
						{
							for (var px = 0; px < cvImage.Cols; px++)
							{
								var currentCluster = bestLabels.Get<int>(py + (px*cvImage.Rows));
								if (currentCluster != clusterIdx) continue;
								{
									image.Set<Vec3b>(0, pos, cvImage.Get<Vec3b>(py, px));
									maskReceiver.Set<byte>(0, pos, grayStrip.Get<byte>(py, px));
									pos++;
								}
							}
						}

						//*************************
						//** Recursive
						//*************************

						var colorsPerCluster = ExtractColorsFromListOfPixels(image, maskReceiver, m + 1,
							clusterIdx, NanoV);
						// Colours are appended in cluster-index order.
						colorTmp.AddRange(colorsPerCluster);
					}

					return colorTmp;
				}
			}
		}


		/// <summary>
		/// Returns the dominant colours of a bitmap, or an empty list when analysis throws. A
		/// 5-pixel border is cut off and the rest is blurred and flattened into RGB and gray
		/// strips; a single near-black result is replaced by the mean of the central 40×40 block.
		/// nanoVersion is passed on to every colour built.
		/// </summary>
		public static List<CxColorcatchColor> GetMainColorsFromUiImage(Bitmap image, int nanoVersion)
		{
			var allBlackImage = false;
			// Matches the cropped area; e.g. a 100×80 bitmap gives 90×70 = 6300 pixels.
			var nbPix = (image.Width - 10)*(image.Height - 10);

			using (var cvImageTmp = ConvertBitMapToMat(image, image.Width, image.Height, MatType.CV_8UC3,
				Scalar.All(0)))
			{
				// With the transposed Mat, Cols-10 and Rows-10 trim 5 pixels from every side of
				// the bitmap; the region shares its data with cvImageTmp.
				Mat cvImage = new Mat(cvImageTmp, new Rect(5, 5, cvImageTmp.Cols - 10, cvImageTmp.Rows - 10));

				List<CxColorcatchColor> colors = null;

				try
				{
					try
					{
						// In-place 9×9 Gaussian blur with sigma 1.2 smooths noise before the
						// histograms are built.
						Cv2.GaussianBlur(cvImage, cvImage, new OpenCvSharp.Size(9, 9), 1.2, 1.2);

						var rgbStrip = new Mat(1, nbPix, MatType.CV_8UC3, Scalar.All(0));
						var grayStrip = new Mat(1, nbPix, MatType.CV_8UC1, Scalar.All(0));
						var counter = 0;
						// Outer loop over Mat columns and inner over rows, which on the transposed
						// Mat walks the bitmap row by row.
						for (var i = 0; i < cvImage.Cols; i++)
						{
							for (var j = 0; j < cvImage.Rows; j++)
							{
								var pix = cvImage.Get<Vec3b>(j, i);
								// Gray uses the 0.299/0.587/0.114 luma weights on R, G and B,
								// truncated to an int.
								var gray = (int) ((pix.Item0*0.299) + (pix.Item1*0.587) + (pix.Item2*0.114));
								rgbStrip.Set<Vec3b>(0, counter, pix);
								grayStrip.Set<byte>(0, counter, (byte) gray);
								counter++;
							}
						}

						try
						{
							colors = ExtractColorsFromListOfPixels(rgbStrip, grayStrip, 0, 0, nanoVersion);

							// A single colour with every channel under 60 counts as black, and the
							// strip result is dropped in favour of a centre average.
							if (colors.Count == 1)
							{
								var tmpColor = colors[0];
								if ((tmpColor.Red < 60) && (tmpColor.Green < 60) && (tmpColor.Blue < 60))
								{
									allBlackImage = true;
									colors = new List<CxColorcatchColor>();
								}
							}

							if (allBlackImage)
							{
								double avgR = 0;
								double avgG = 0;
								double avgB = 0;
								double count = 0;
								// Central 40×40 block of the blurred, cropped Mat; e.g. 90 rows
								// give rows 25 to 64.
								for (var py = (int) ((cvImage.Rows/2.0) - 20); py < (int) ((cvImage.Rows/2.0) + 20); py++)
								{
									for (var px = (int) ((cvImage.Cols/2.0) - 20); px < (int) ((cvImage.Cols/2.0) + 20);
										px++)
									{
										var outVec3B = cvImage.Get<Vec3b>(py, px);
										avgR += outVec3B.Item0;
										avgG += outVec3B.Item1;
										avgB += outVec3B.Item2;
										count++;
									}
								}
								avgR /= count;
								avgG /= count;
								avgB /= count;
								CxColorcatchColor color;
								color = new CxColorcatchColor();
								color.InitCc4ColorWithRed(avgR, avgG, avgB, nanoVersion);
								colors.Add(color);
							}
						}
						catch (Exception e)
						{
							// Any failure during extraction yields an empty list rather than a
							// partial one.
							Console.WriteLine("Error with ExtractColorsFromListOfPixels: " + e);
							colors = new List<CxColorcatchColor>();
							return colors;
						}
						grayStrip.Dispose();
						rgbStrip.Dispose();
						grayStrip.Dispose();
						return colors;
					}
					catch (Exception e)
					{
						Console.WriteLine("Error with sourceCvImage: " + e);
						colors = new List<CxColorcatchColor>();
						return colors;
					}
				}
				catch (ArgumentException argumentException)
				{
					Console.WriteLine("Error in [GetMainColorsFromUiImage] when clonning target: " + argumentException);
					colors = new List<CxColorcatchColor>();
					return colors;
				}
			}
		}

		#endregion
	}
}
