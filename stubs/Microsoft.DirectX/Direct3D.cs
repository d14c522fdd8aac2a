// Stand-in for Managed DirectX 9 (Microsoft.DirectX.Direct3D), which cannot be had or run here:
// the device keeps what is set on it and draws no 3D scene; Clear, Font.DrawText and Present
// show the text on the window through System.Drawing.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D {
	public enum DeviceType { Hardware }
	public enum CreateFlags { MixedVertexProcessing }
	public enum DepthFormat { D16 }
	public enum SwapEffect { Discard }
	[Flags] public enum ClearFlags { Target=1, ZBuffer=2 }
	public enum TextureFilter { Linear=2 }
	public enum TextureOperation { SelectArg2=3, ModulateAlphaAddColor=18 }
	public enum PrimitiveType { TriangleStrip=5 }
	[Flags] public enum VertexFormats { Position=2, Transformed=4, Diffuse=64, Texture1=256 }
	public enum Pool { Default }
	public enum Usage { None }
	public enum LockFlags { None }
	public enum Cull { None=1 }
	[Flags] public enum DrawTextFormat { Left=0, Right=2, Bottom=8 }

	public class PresentParameters {
		public bool Windowed;
		public DepthFormat AutoDepthStencilFormat;
		public bool EnableAutoDepthStencil;
		public SwapEffect SwapEffect;
	}

	public class Transforms {
		public Matrix World=Matrix.Identity;
		public Matrix View=Matrix.Identity;
		public Matrix Projection=Matrix.Identity;
	}

	public class RenderStates {
		public Cull CullMode;
		public bool Lighting;
		public bool ZBufferEnable;
	}

	public class SamplerStage {
		public TextureFilter MagFilter;
	}

	public class TextureStage {
		public TextureOperation ColorOperation;
	}

	public class Device : IDisposable {
		public event EventHandler DeviceReset;
		public readonly Transforms Transform=new Transforms();
		public readonly RenderStates RenderState=new RenderStates();
		public readonly SamplerStage[] SamplerState={new SamplerStage()};
		public readonly TextureStage[] TextureState={new TextureStage()};
		public VertexFormats VertexFormat;
		private Texture[] textures=new Texture[1];
		private VertexBuffer[] streams=new VertexBuffer[1];
		private Control window;
		internal Bitmap backBuffer;

		/// <summary>
		/// Only the window is kept; the adapter, device type, flags and presentation parameters are
		/// ignored, where Direct3D would create a device from them.
		/// </summary>
		public Device(int adapter,DeviceType deviceType,Control renderWindow,CreateFlags behaviorFlags,params PresentParameters[] presentationParameters) {
			window=renderWindow;
		}

		/// <summary>
		/// Only the Target flag has an effect here, and zdepth and stencil are ignored, where
		/// Direct3D would also clear the depth buffer; the bitmap used as back buffer is made or
		/// remade to the window's client size, at least 1 by 1.
		/// </summary>
		public void Clear(ClearFlags flags,Color color,float zdepth,int stencil) {
			Size size=new Size(Math.Max(window.ClientSize.Width,1),Math.Max(window.ClientSize.Height,1));
			if(backBuffer==null || backBuffer.Size!=size) {
				Dispose();
				backBuffer=new Bitmap(size.Width,size.Height);
			}
			if((flags & ClearFlags.Target)!=0)
				using(Graphics g=Graphics.FromImage(backBuffer)) g.Clear(color);
		}

		public void BeginScene() {
		}

		public void EndScene() {
		}

		public void Present() {
			using(Graphics g=window.CreateGraphics()) g.DrawImageUnscaled(backBuffer,0,0);
		}

		public void SetTexture(int stage,Texture texture) {
			textures[stage]=texture;
		}

		public void SetStreamSource(int streamNumber,VertexBuffer streamData,int offsetInBytes) {
			streams[streamNumber]=streamData;
		}

		public void DrawPrimitives(PrimitiveType primitiveType,int startVertex,int primitiveCount) {
			// no 3D scene is drawn here
		}

		public void Dispose() {
			if(backBuffer!=null) backBuffer.Dispose();
			backBuffer=null;
		}
	}

	public class Sprite {
	}

	public class Font {
		private Device device;
		private System.Drawing.Font font;

		public Font(Device device,System.Drawing.Font font) {
			this.device=device;
			this.font=font;
		}

		public void DrawText(Sprite sprite,string text,Rectangle rect,DrawTextFormat format,Color color) {
			StringFormat sf=new StringFormat();
			if((format & DrawTextFormat.Right)!=0) sf.Alignment=StringAlignment.Far;
			if((format & DrawTextFormat.Bottom)!=0) sf.LineAlignment=StringAlignment.Far;
			using(Graphics g=Graphics.FromImage(device.backBuffer))
			using(Brush b=new SolidBrush(color))
				g.DrawString(text,font,b,rect,sf);
		}
	}

	public class Texture {
		public TextureFilter AutoGenerateFilterType;
		internal Bitmap bitmap;
	}

	public class TextureLoader {
		public static Texture FromFile(Device device,string srcFile) {
			Texture t=new Texture();
			t.bitmap=new Bitmap(srcFile);
			return t;
		}
	}

	public class CustomVertex {
		public struct PositionColoredTextured {
			public float X, Y, Z;
			public int Color;
			public float Tu, Tv;
		}

		public struct TransformedTextured {
			public const VertexFormats Format=VertexFormats.Transformed | VertexFormats.Texture1;
			public float X, Y, Z;
			public float Tu, Tv;
		}
	}

	public class VertexBuffer : IDisposable {
		public event EventHandler Created;
		private Array vertices;

		public VertexBuffer(Type typeVertexType,int numVerts,Device device,Usage usage,VertexFormats vertexFormat,Pool pool) {
			vertices=Array.CreateInstance(typeVertexType,numVerts);
		}

		public Array Lock(int offsetToLock,LockFlags flags) {
			return vertices;
		}

		public GraphicsStream Lock(int offsetToLock,int sizeToLock,LockFlags flags) {
			return new GraphicsStream(vertices);
		}

		public void Unlock() {
		}

		public void Dispose() {
			vertices=null;
		}
	}
}
