// Stand-in for Managed DirectX 9 (Microsoft.DirectX.DirectSound), which cannot be had or run here:
// the buffers read their WAV files, but there is no audio device, so no sound is heard.
using System;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectSound {
	public enum CooperativeLevel {
		Normal
	}

	public enum BufferPlayFlags {
		Default
	}

	public class Device {
		private Control owner;
		private CooperativeLevel level;

		public void SetCooperativeLevel(Control owner,CooperativeLevel level) {
			this.owner=owner;
			this.level=level;
		}
	}

	public class SecondaryBuffer {
		private byte[] data;
		private int position=0;
		private bool playing=false;

		public SecondaryBuffer(string fileName,Device parent) {
			// the game names its files with Windows' separator
			data=File.ReadAllBytes(fileName.Replace('\\',Path.DirectorySeparatorChar));
		}

		public void SetCurrentPosition(int newPosition) {
			position=newPosition;
		}

		public void Play(int priority,BufferPlayFlags flags) {
			playing=true;
		}
	}
}
