/*
 * Provides an abstract windowed Direct3D form that subclasses complete by supplying RenderScene
 * and CreateVertexBuffers. InitGFX must run first: it creates the device, calls
 * CreateVertexBuffers, applies render state, builds the text font and loads the camera values from
 * the registry. After that, each paint calls Render, which clears the target, sets the matrices,
 * calls RenderScene, presents the frame and updates a frames-per-second count. Mouse drags change
 * six camera fields in proportion to the client size. Releasing a button or pressing C saves those
 * fields under HKCU\Software\<regtitle>, and closing the form disposes the device.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace DXWindows
{
	public abstract class D3DWindow : System.Windows.Forms.Form
	{
		public D3DWindow()
		{
			this.Width = 640;
			this.Height = 480;
			this.CenterToScreen();			
		}
		
		/// <summary>
		/// Returns false without drawing until InitGFX has created Dev; otherwise it draws one
		/// frame and returns true.
		/// </summary>
		protected bool Render()
		{
			if (Dev == null)
				return false;
			
			// Clears colour to black and depth to 1.0, the farthest value, so the previous frame's
			// depth cannot hide new geometry.
			Dev.Clear(ClearFlags.Target | ClearFlags.ZBuffer, System.Drawing.Color.Black, 1.0f, 0);

			Dev.BeginScene();

			// render stuff
			SetupMatrices();
			// SetupMatrices runs before RenderScene on every frame, so the projection always uses
			// the current client aspect ratio.
			RenderScene();

			Dev.EndScene();

			Dev.Present();
			
			// FPSLS holds the tick count at which the current counting window began. Once at least
			// 1000 ms have passed, FPSVal takes that window's frame count and counting restarts;
			// for example, 58 frames presented between ticks 5000 and 6003 make FPSVal 58.
			FPSCount++;
			if ( System.Environment.TickCount >= FPSLS + 1000 ) {
				FPSVal = FPSCount;
				FPSCount = 0;
				FPSLS = System.Environment.TickCount;
			}
			
			return true;
		}
		
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			if (Dev != null)
				Dev.Dispose();
			
			base.OnClosing(e);
		}
		
		protected void RenderText(string text, Microsoft.DirectX.Direct3D.Font fnt, float x, float y, System.Drawing.Color color){
			// Plain text only: the outline and shadow flags are false, so the colour and distance
			// arguments after them are ignored.
			RenderText(text,fnt,x,y,color,System.Drawing.Color.Black,false,false,0,System.Drawing.Color.Black);
		}
        /// <summary>
        /// Draws layers back to front: the shadow offset by shadowDistance on both axes, then four
        /// outline copies shifted one pixel diagonally, and the primary text last so it sits on
        /// top. Positions are truncated to int, and each layout rectangle spans a full client size
        /// from the text origin.
        /// </summary>
        protected void RenderText(string text, Microsoft.DirectX.Direct3D.Font fnt, float x, float y, System.Drawing.Color primaryColor, System.Drawing.Color outlineColor, bool outline, bool shadow, float shadowDistance, System.Drawing.Color shadowColor)
        {
            if (shadow)
            {
                fnt.DrawText(null, text, new System.Drawing.Rectangle((int)(x + shadowDistance), (int)(y + shadowDistance), ClientRectangle.Width, ClientRectangle.Height), DrawTextFormat.Left, shadowColor);
            }
            if (outline)
            {
                fnt.DrawText(null, text, new System.Drawing.Rectangle((int)x - 1, (int)y - 1, ClientRectangle.Width, ClientRectangle.Height), DrawTextFormat.Left, outlineColor);
                fnt.DrawText(null, text, new System.Drawing.Rectangle((int)x - 1, (int)y + 1, ClientRectangle.Width, ClientRectangle.Height), DrawTextFormat.Left, outlineColor);
                fnt.DrawText(null, text, new System.Drawing.Rectangle((int)x + 1, (int)y - 1, ClientRectangle.Width, ClientRectangle.Height), DrawTextFormat.Left, outlineColor);
                fnt.DrawText(null, text, new System.Drawing.Rectangle((int)x + 1, (int)y + 1, ClientRectangle.Width, ClientRectangle.Height), DrawTextFormat.Left, outlineColor);
            }
            fnt.DrawText(null, text, new System.Drawing.Rectangle((int)x, (int)y, ClientRectangle.Width, ClientRectangle.Height), DrawTextFormat.Left, primaryColor);
        }

		/// <summary>
		/// Returns false if a DirectXException occurs during setup; other exception types
		/// propagate.
		/// </summary>
		protected bool InitGFX()
		{		
			try
			{
				// create the direct3d shit
				PresentParameters presentParams = new PresentParameters();
				presentParams.Windowed = true;
				presentParams.AutoDepthStencilFormat = DepthFormat.D16;
				presentParams.EnableAutoDepthStencil = true;
				presentParams.SwapEffect = SwapEffect.Discard;

				Dev = new Device(0,DeviceType.Hardware,this,CreateFlags.MixedVertexProcessing,new PresentParameters[]{presentParams});
				Dev.SamplerState[0].MagFilter = TextureFilter.Linear;
				CreateVertexBuffers();
				
				// The subscription makes onResetDevice reapply render state after every device
				// reset, and the direct call applies that state the first time, since no reset has
				// happened yet.
				Dev.DeviceReset += new System.EventHandler(this.onResetDevice);
				onResetDevice(Dev, null);

				dFont = new Microsoft.DirectX.Direct3D.Font(Dev,new System.Drawing.Font("Arial", 10));

				// LoadCam runs last and overwrites the field initial values, or zeros them if the
				// registry values are missing.
				LoadCam();
				return true;
			}
			catch (Microsoft.DirectX.DirectXException)
			{	
				return false;
			}
		}
		
		/// <summary>
		/// Does not call base.OnPaint, so Paint event subscribers are not raised.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			Render();
		}

		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			mousex = e.X;
			mousey = e.Y;

			base.OnMouseDown (e);
		}

		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			// save cam
			SaveCam();

			base.OnMouseUp (e);
		}

		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{
			// handle mouse move
			int dx = e.X - mousex;
			int dy = e.Y - mousey;

			// Each delta is a fraction of the client size times a per-axis constant. For example,
			// a left drag of 64 px in a 640 px wide client adds 64/640 × 20 = 2 to camx2, while
			// the same right drag adds 0.1 × −3 = −0.3 to camx.
			if ( e.Button == MouseButtons.Left ) {
				// move around the view
				camx2 += (dx / (float)ClientSize.Width) * camx2D;
				camy2 += (dy / (float)ClientSize.Height) * camy2D;
				SetupMatrices();
			} else if ( e.Button == MouseButtons.Right ) {
				// move around the center mass
				camx += (dx / (float)ClientSize.Width) * camxD;
				camy += (dy / (float)ClientSize.Height) * camyD;
				SetupMatrices();
			} else if ( e.Button == MouseButtons.Middle ) {
				// A middle drag changes camz and camz2 without calling SetupMatrices.
				camz += (dx / (float)ClientSize.Width) * camzD;
				camz2 += (dy / (float)ClientSize.Height) * camz2D;
			}
			
			// Updated on every move, whether or not a button is held, so each delta covers only
			// the step since the previous event.
			mousex = e.X;
			mousey = e.Y;
				
			base.OnMouseMove (e);
		}

		/// <summary>
		/// This base version reads none of the camera fields. The eye sits at (0,0,camy2D) =
		/// (0,0,−20) looking at the origin with +Y up, and the left-handed projection uses a 45°
		/// field of view, the client aspect ratio, and near and far planes of 1 and camz2D = 50.
		/// </summary>
		protected virtual void SetupMatrices() {

			// Set up a View
			Dev.Transform.View = Matrix.LookAtLH(new Vector3(0, 0, camy2D), new Vector3(0,0,0), new Vector3(0,1,0));

			// Set up a projection matrix
			Dev.Transform.Projection = Matrix.PerspectiveFovLH(
				(float)Math.PI/4,
				(float)ClientRectangle.Width/(float)ClientRectangle.Height, 
				1.0f, camz2D);

		}
		
			 
		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			// C resets and saves the camera, then returns without calling base.OnKeyDown, so
			// KeyDown subscribers never see that key.
			if ( e.KeyCode == Keys.C ) {
				ResetCam();
				return;
			}

			base.OnKeyDown (e);
		}
		
		/// <summary>
		/// The sender must be the Device; this turns off back-face culling and fixed-function
		/// lighting and turns on depth testing.
		/// </summary>
		protected void onResetDevice(object sender, System.EventArgs e) {
			Device dev = (Device) sender;
			dev.RenderState.CullMode = Cull.None;
			dev.RenderState.Lighting = false;
			dev.RenderState.ZBufferEnable = true;
		}
		
		/// <summary>
		/// Sets all six camera fields to zero rather than to their initial values, then saves them.
		/// </summary>
		private void ResetCam(){
			camx = 0;
			camy = 0;
			camz = 0;
			camx2 = 0;
			camy2 = 0;
			camz2 = 0;
			SaveCam();
		}
		
		/// <summary>
		/// Writes under HKCU\Software\&lt;regtitle&gt;, creating that subkey if it is absent;
		/// LoadCam reads the values back through ToString and float.Parse.
		/// </summary>
		private void SaveCam(){
			Microsoft.Win32.RegistryKey key;
			key = Microsoft.Win32.Registry.CurrentUser;
			key = key.OpenSubKey("Software", true);
			key = key.CreateSubKey(regtitle);
			key.SetValue("CamX", camx);
			key.SetValue("CamX2", camx2);
			key.SetValue("CamY", camy);
			key.SetValue("CamY2", camy2);
			key.SetValue("CamZ", camz);
			key.SetValue("CamZ2", camz2);
			key.Close();
		}		
		
		/// <summary>
		/// Any failure, such as a missing key or value or unparsable text, falls into the catch,
		/// which stores zeros.
		/// </summary>
		private void LoadCam(){
			try {
				Microsoft.Win32.RegistryKey key;
				key = Microsoft.Win32.Registry.CurrentUser;
				key = key.OpenSubKey("Software", true);
				key = key.OpenSubKey(regtitle, false);
				camx = float.Parse(key.GetValue("CamX").ToString());
				camy = float.Parse(key.GetValue("CamY").ToString());
				camz = float.Parse(key.GetValue("CamZ").ToString());
				camx2 = float.Parse(key.GetValue("CamX2").ToString());
				camy2 = float.Parse(key.GetValue("CamY2").ToString());
				camz2 = float.Parse(key.GetValue("CamZ2").ToString());
				key.Close();
			} catch (Exception) {
				// if they haven't focused cam, create defaults
                ResetCam();
				SaveCam();
			}
		}

		protected abstract void RenderScene();
		protected abstract void CreateVertexBuffers();

		/// <summary>
		/// Drag scale factors, one per camera field; camy2D and camz2D also serve as the view
		/// distance and far plane in SetupMatrices.
		/// </summary>
		private const float camx2D = 20f;
		private const float camy2D = -20f;
		private const float camxD = -3f;
		private const float camyD = -3f;
		private const float camzD = 3f;
		private const float camz2D = 50f;

		private int mousex, mousey;
		/// <summary>
		/// Null until InitGFX succeeds; Render draws nothing while it is null.
		/// </summary>
		protected Device Dev = null;
		protected string title="";
		protected string regtitle="";
		protected float camx = .704f;
		protected float camy = .566f;
		protected float camz = .014f;
		protected float camx2 = 123.987f;
		protected float camy2 = 117.417f;
		protected float camz2 = 8.907f;
		
		/// <summary>
		/// Frames counted in the last completed window of at least one second; zero until the first
		/// window ends.
		/// </summary>
		protected long FPSVal;
		private long FPSCount;
		private float FPSLS;
		
		protected Microsoft.DirectX.Direct3D.Font dFont;
	}
}
