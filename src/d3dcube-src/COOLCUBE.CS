using System;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace D3DCube {
	public class CoolCube {

		// local objects
		private Texture text;

		// required local objects
		private Device Dev = null;
		private VertexBuffer vertexBuffer = null;

		// local variables
		private float Width = 1.0f, Height = 1.0f, Depth = 1.0f;
		private float X = -0.5f, Y = -0.5f, Z = -0.5f;
		private int DiffuseColor = Color.Gray.ToArgb();

		public CoolCube(Device Dev, Texture texture) {
			if (Dev == null) {
				throw new System.ArgumentException("Dev cannot be null", "Dev");
			}
			this.Dev = Dev;
			
			this.texture = texture;

			createVertexBuffer();
		}
		
		public CoolCube(Device Dev, Texture texture, Color DColor){
			if (Dev == null){
				throw new System.ArgumentException("Dev cannot be null", "Dev");
			}
			this.Dev = Dev;

			this.texture = texture;
			this.diffuseColor = DColor;
			createVertexBuffer();			
		}

		// create the vertexBufferFuction
		public void createVertexBuffer() {
			if ( vertexBuffer != null ) {
				vertexBuffer.Dispose();
			}
			vertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionColoredTextured), 18, Dev, 0, VertexFormats.Diffuse | VertexFormats.Texture1 | VertexFormats.Position, Pool.Default);
			vertexBuffer.Created += new System.EventHandler(this.onCreateVertexBuffer);
			onCreateVertexBuffer(vertexBuffer, null);
		}

		// renders the vertex buffer
		public void render() {
			// push out world transform
			Matrix world = Dev.Transform.World;
			Dev.Transform.World = Matrix.Multiply(Matrix.Translation(X,Y,Z),world);
			
			// set the texture
			Dev.SetTexture(0, text);
			
			// ugly texture hack
			Dev.TextureState[0].ColorOperation = TextureOperation.ModulateAlphaAddColor;

			// render the vertex buffer going down the array
			Dev.SetStreamSource(0, vertexBuffer, 0);
			Dev.VertexFormat = VertexFormats.Diffuse | VertexFormats.Texture1 | VertexFormats.Position;

			Dev. DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
			Dev.DrawPrimitives( PrimitiveType.TriangleStrip, 4, 8); 
			Dev.DrawPrimitives(PrimitiveType.TriangleStrip, 14, 2);

			// ugly texture hack
			Dev.TextureState[0].ColorOperation = TextureOperation.SelectArg2;

			// get our world views back
			Dev.Transform.World = world;

		}

		// callback for creating a vertex buffer
		private void onCreateVertexBuffer(object sender, System.EventArgs e) {
			if (!(sender is VertexBuffer)) {
				throw new System.ArgumentException("The sender must be a VertexBuffer", "sender");
			}
			VertexBuffer vertexBuffer = (VertexBuffer)sender;

			// lets lock the array
			CustomVertex.PositionColoredTextured[] vertices = (CustomVertex.PositionColoredTextured[])vertexBuffer.Lock(0,0); //To get ready for writing


			// top strip
			vertices[0].X = 0;
			vertices[0].Y = (0) + height;
			vertices[0].Z = 0;
			vertices[0].Color = DiffuseColor;
			vertices[0].Tu = 0/6.0f;
			vertices[0].Tv = 1;

			vertices[1].X = 0;
			vertices[1].Y = (0)  + height;
			vertices[1].Z = (0) + depth;
			vertices[1].Color = DiffuseColor;
			vertices[1].Tu = 0/6.0f;
			vertices[1].Tv = 0;


			vertices[2].X = 0 + width;
			vertices[2].Y = (0) + height;
			vertices[2].Z = 0;
			vertices[2].Color = DiffuseColor;
			vertices[2].Tu = 1.0f/6.0f;
			vertices[2].Tv = 1f;

			vertices[3].X = 0 + width;
			vertices[3].Y = (0) + height;
			vertices[3].Z = (0) + depth;
			vertices[3].Color = DiffuseColor;
			vertices[3].Tu = 1.0f/6.0f;
			vertices[3].Tv = 0f;

			//side one
			vertices[4].X = 0;
			vertices[4].Y = 0;
			vertices[4].Z = 0;
			vertices[4].Color = DiffuseColor;
			vertices[4].Tu = 2.0f/6.0f;
			vertices[4].Tv = 1;

			vertices[5].X = 0;
			vertices[5].Y = 0  + height;
			vertices[5].Z = 0;
			vertices[5].Color = DiffuseColor;
			vertices[5].Tu = 2.0f/6.0f;
			vertices[5].Tv = 0;

			vertices[6].X = 0 + width;
			vertices[6].Y = 0;
			vertices[6].Z = 0;
			vertices[6].Color = DiffuseColor;
			vertices[6].Tu = 3.0f/6.0f;
			vertices[6].Tv = 1;

			vertices[7].X = 0 + width;
			vertices[7].Y = 0  + height;
			vertices[7].Z = 0;
			vertices[7].Color = DiffuseColor;
			vertices[7].Tu = 3.0f/6.0f;
			vertices[7].Tv = 0;

			//side two
			vertices[8].X = 0 + width;
			vertices[8].Y = 0;
			vertices[8].Z = 0 + depth;
			vertices[8].Color = DiffuseColor;
			vertices[8].Tu = 4.0f/6.0f;
			vertices[8].Tv = 1;

			vertices[9].X = 0+ width;
			vertices[9].Y = 0 + height;
			vertices[9].Z = 0 + depth;
			vertices[9].Color = DiffuseColor;
			vertices[9].Tu = 4.0f/6.0f;
			vertices[9].Tv = 0;

			vertices[10].X = 0;
			vertices[10].Y = 0;
			vertices[10].Z = 0 + depth;
			vertices[10].Color = DiffuseColor;
			vertices[10].Tu = 5.0f/6.0f;
			vertices[10].Tv = 1;

			vertices[11].X = 0;
			vertices[11].Y = 0 + height;
			vertices[11].Z = 0 + depth;
			vertices[11].Color = DiffuseColor;
			vertices[11].Tu = 5.0f/6.0f;
			vertices[11].Tv = 0;

			// bottom strip
			vertices[12].X = 0;
			vertices[12].Y = 0;
			vertices[12].Z = 0;
			vertices[12].Color = DiffuseColor;
			vertices[12].Tu = 6.0f/6.0f;
			vertices[12].Tv = 1;

			vertices[13].X = 0;
			vertices[13].Y = (0)  + height;
			vertices[13].Z = 0;
			vertices[13].Color = DiffuseColor;
			vertices[13].Tu = 6.0f/6.0f;
			vertices[13].Tv = 0;

			vertices[14].X = 0 + width;
			vertices[14].Y = 0;
			vertices[14].Z = 0;
			vertices[14].Color = DiffuseColor;
			vertices[14].Tu = 1.0f/6.0f;
			vertices[14].Tv = 1;

			vertices[15].X = 0 + width;
			vertices[15].Y = 0;
			vertices[15].Z = (0) + depth;
			vertices[15].Color = DiffuseColor;
			vertices[15].Tu = 1.0f/6.0f;
			vertices[15].Tv = 0;
			
			// end of strip
			vertices[16].X = 0;
			vertices[16].Y = 0;
			vertices[16].Z = 0;
			vertices[16].Color = DiffuseColor;
			vertices[16].Tu = 2.0f/6.0f;
			vertices[16].Tv = 1;

			vertices[17].X = 0;
			vertices[17].Y = 0;
			vertices[17].Z = 0 + depth;
			vertices[17].Color = DiffuseColor;
			vertices[17].Tu = 2.0f/6.0f;
			vertices[17].Tv = 0;

			vertexBuffer.Unlock();//I'm done writing
		}
		
		#region Properties

		public float width {
			set { 
				if (Width != value) {
					Width = value;
					onCreateVertexBuffer(vertexBuffer, null);
				}
			}
			get { return Width; }
		}

		public float height {
			set { 
				if (Height != value) {
					Height = value;
					onCreateVertexBuffer(vertexBuffer, null);
				}
			}
			get { return Height; }
		}


		public float depth {
			set { 
				if ( Depth != value ) {
					Depth = value;
					onCreateVertexBuffer(vertexBuffer, null);
				}
			}
			get { return Depth; }
		}

		// xyz setters
		public float x {
			set { 
				if ( this.X != value ) {
					this.X = value;
				}
			}
			get { return X; }
		}
		public float y {
			set { 
				if ( this.Y != value ) {
					this.Y = value;
				}
			}
			get { return Y; }
		}
		public float z {
			set { 
				if ( this.Z != value ) {
					this.Z = value;
				}
			}
			get { return Z; }
		}
		
		public Texture texture {
			set { text = value; }
		}
		
		public Color diffuseColor {
			get { 
				return Color.FromArgb(DiffuseColor);
			}
			set {
				if ( DiffuseColor != value.ToArgb() ) {
					DiffuseColor = value.ToArgb();
					createVertexBuffer();
				}
			}
		}
		#endregion
	}
}
