/*
 * EventArgs carriers for device-state, push-button, colour-list and image notifications; each
 * stores its constructor arguments in public readonly fields and holds no other logic.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;

#endregion

namespace Drasator
{
	public class NanoStateChangedEventArgs : EventArgs
	{
		public readonly int NanoState;

		/// <summary>
		/// The enum is kept as its underlying int value.
		/// </summary>
		public NanoStateChangedEventArgs(CxDefinitions.DeviceState newValue)
		{
			NanoState = (int) newValue;
		}
	}

	public class PushButtonChangedEventArgs : EventArgs
	{
		public readonly int PushButtonStatus;

		public PushButtonChangedEventArgs(int status)
		{
			PushButtonStatus = status;
		}
	}

	public class ColorsChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Holds the caller's list reference, so later changes to that list show through the event.
		/// </summary>
		public readonly List<CxColorcatchColor> ColorsValue;

		public ColorsChangedEventArgs(List<CxColorcatchColor> newValue)
		{
			ColorsValue = newValue;
		}
	}

	public class ImageBitmapChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Both bitmaps are held by reference; nothing here disposes them.
		/// </summary>
		public readonly Bitmap ImageBitmap;
		public readonly Bitmap ImageBitmapProfiled;

		public ImageBitmapChangedEventArgs(Bitmap newValue, Bitmap newValueProfiled)
		{
			ImageBitmap = newValue;
			ImageBitmapProfiled = newValueProfiled;
		}
	}

	public class ImageByteChangedEventArgs : EventArgs
	{
		public readonly byte[] ImageByte;
		public readonly byte[] ImageByteProfiled;

		public ImageByteChangedEventArgs(byte[] newValue, byte[] newValueProfiled)
		{
			ImageByte = newValue;
			ImageByteProfiled = newValueProfiled;
		}
	}
}
