/*
 * Runs a falling-block puzzle game in a Direct3D window. Main shows a settings dialog, initializes
 * graphics, builds a bordered 12x20 cube grid, then loops rendering and pumping window messages
 * until the form closes. Each frame RenderScene draws a screen-space background quad, the info
 * text, the grid and an overlay for the current state; while Playing it calls blockTimeTrigger
 * once GameSpeed milliseconds have passed since lastTrigger, which spawns, lowers or fixes the
 * current block. Key presses drive the falling block and move between the GameState values. Full
 * rows are flagged by checkLines, faded in RenderGame, then removed by dropLine.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectSound;
using DXWindows;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using D3DCube;

namespace CubeTris {
	public class CubeTrisWindow : DXWindows.D3DWindow {
		public enum GameState {
			StartGame,
			GameOver,
			Paused,
			Playing,
			HighScore
		}
        // Options
		private int Diff = 2;
		private bool SoundOpt=true;
		// Sound
        private Microsoft.DirectX.DirectSound.Device SDev;
		/// <summary>
		/// Each sound event has an array of alternative buffers, and PlayRndSound picks one of them
		/// at random.
		/// </summary>
		private SecondaryBuffer[] SLine;
		private SecondaryBuffer[] SMultiLine;
		private SecondaryBuffer[] SStartGame;
		private SecondaryBuffer[] SGameOver;
		private SecondaryBuffer[] SRotate;
		private SecondaryBuffer[] SMove;
		private SecondaryBuffer[] SDrop;
		// Graphics
		private VertexBuffer vertexBuffer;
		private Texture bgText;
		private Microsoft.DirectX.Direct3D.Font SuperFont;
		private long score=0;
		// The game
		protected GameState gameState = GameState.StartGame;
		/// <summary>
		/// Milliseconds between automatic descent steps. It is reset to DGameSpeed by resetGame and
		/// multiplied by getTimeAdjustValue after each clear.
		/// </summary>
		private float GameSpeed=DGameSpeed;
		/// <summary>
		/// cBlock is the falling block and nBlock is the preview that spawnBlock promotes next;
		/// null cBlock means the next trigger spawns.
		/// </summary>
		private Block cBlock=null;
		private Block nBlock=null;
		/// <summary>
		/// Per-row flags written by checkLines and consumed by RenderGame once the fade finishes.
		/// </summary>
		private bool[] lines=new bool[20];
		private bool dLines=false;
		/// <summary>
		/// Columns 0 and 11 and rows 0 and 19 hold border cubes; cells 1..10 by 1..18 are the play
		/// area, where null means empty.
		/// </summary>
		private D3DCube.CoolCube[,] grid=new D3DCube.CoolCube[12,20];
		/// <summary>
		/// One backing cube per cell, drawn behind the board at z 0.4.
		/// </summary>
		private D3DCube.CoolCube[,] extraCubes=new D3DCube.CoolCube[12,20];
		private double lastTrigger=Environment.TickCount;
		/// <summary>
		/// Tick count when checkLines last ran; the row fade in RenderGame is timed from it.
		/// </summary>
		private double dLineTick=0;
		// Fps
		private bool FPSShow=false;
		// settings
		private Matrix World=Matrix.Identity;

		const int BonusScore=1000;
		const float DGameSpeed=1000;

		public CubeTrisWindow() {
			title="CubeTris!";
			this.Text=title;
			regtitle="CubeTris";
			this.Icon=new System.Drawing.Icon(this.GetType(),"cubtris.ico");
		}

		public static void Main() {
			CubeTrisWindow frm=new CubeTrisWindow();

			SettingWindow s=new SettingWindow(frm);
			s.Show();
			while(s.Created)
				Application.DoEvents();

			// A negative Diff from the settings window skips the game; initGame loads textures
			// onto Dev, so it must follow a successful InitGFX.
			if(frm.Diff>-1) {

				if(!frm.InitGFX()) {
					MessageBox.Show("Unable to initialize");
				} else {
					frm.initGame();
					frm.SetupMatrices();
					frm.Show();
					frm.resetGame();
					while(frm.Created) {
						frm.Render();
						Application.DoEvents();
					}
				}
			}
			Application.Exit();
		}

		public void setDifficulty(int value) {
			Diff=value;
		}

		/// <summary>
		/// Factor applied to GameSpeed per clear, e.g. Diff 3 turns 1000 ms into 900, then 810.
		/// Unknown values return 1, so speed stays fixed.
		/// </summary>
		private float getTimeAdjustValue() {
			if(Diff==0) return 1;
			if(Diff==1) return 0.99f;
			if(Diff==2) return 0.975f;
			if(Diff==3) return 0.90f;
			if(Diff==4) return 0.80f;
			if(Diff==5) return 0.65f;
			return 1;
		  }

		public static string getDiffString(int Diff) {
		  if(Diff==0) return "Kiddy Game";
		  if(Diff==1) return "Easy-Peasy";
		  if(Diff==2) return "Normal";
		  if(Diff==3) return "Kinda Hard";
		  if(Diff==4) return "Hard";
		  if(Diff==5) return "MC Escher";
		  return "";
		  }
		/// <summary>
		/// Blocks in a message loop until the high score window is inactive, ignoring exceptions
		/// from DoEvents, then resetGame returns the state to StartGame.
		/// </summary>
		private void enterHighScore() {
			gameState=GameState.HighScore;
			HighScores h=new HighScores();
			h.Show(this.regtitle,this.score,Diff);
			while(h.Active) {
				try {
					Application.DoEvents();
				}
				catch(Exception) {}
			}
			h.Dispose();
			resetGame();
		}

		private void showSettings() {
			SettingWindow s=new SettingWindow(this);
			s.setDiff(this.Diff);
			int oldDiff=this.Diff;
			s.Show();
			while(s.Created) {
				try {
					Application.DoEvents();
				}
				catch(Exception) {}
			}
			s.Dispose();
			// A negative Diff disposes this window, which ends the render loop in Main; a changed
			// difficulty restarts the game.
			if(Diff<0) {
				this.Dispose();
				return;
			}
			if(Diff!=oldDiff) resetGame();
		}

		private void initGame() {
			// Textures are loaded by bare file name, so they are looked up relative to the working
			// directory.
			Texture borderHText=TextureLoader.FromFile(Dev,"BorderH.bmp");
			Texture borderVText=TextureLoader.FromFile(Dev,"BorderV.bmp");
			Texture borderTLText=TextureLoader.FromFile(Dev,"Bordertl.bmp");
			Texture borderBRText=TextureLoader.FromFile(Dev,"Borderbr.bmp");
			Texture borderTRText=TextureLoader.FromFile(Dev,"Bordertr.bmp");
			Texture borderBLText=TextureLoader.FromFile(Dev,"Borderbl.bmp");
			Texture backText=TextureLoader.FromFile(Dev,"Back.bmp");
			bgText=TextureLoader.FromFile(Dev,"funkyvibe.bmp");

			// Side borders cover rows 1..18 and top and bottom borders columns 1..10; the four
			// corners get their own textures below.
			for(int i=1;i<19;i++) {
				grid[0,i]=new D3DCube.CoolCube(Dev,borderVText);
				grid[11,i]=new D3DCube.CoolCube(Dev,borderVText);
			}
			for(int i=1;i<11;i++) {
				grid[i,19]=new D3DCube.CoolCube(Dev,borderHText);
				grid[i,0]=new D3DCube.CoolCube(Dev,borderHText);
			}
			grid[0,0]=new D3DCube.CoolCube(Dev,borderTLText);
			grid[11,19]=new D3DCube.CoolCube(Dev,borderBRText);
			grid[11,0]=new D3DCube.CoolCube(Dev,borderTRText);
			grid[0,19]=new D3DCube.CoolCube(Dev,borderBLText);

			for(int i=0;i<12;i++)  {
				for(int j=0;j<20;j++) {
					extraCubes[i,j]=new D3DCube.CoolCube(Dev,backText);
					// Backing cubes run x from 5 down to -6, while setGridCubes places grid cells
					// at x = -6+i.
					extraCubes[i,j].x=5-i;
					extraCubes[i,j].y=9-j;
					extraCubes[i,j].z=0.4f;
					extraCubes[i,j].depth=0.2f;
				}
			}
			// Gives the border cubes their world positions; dropLine calls this again after
			// shifting rows.
			setGridCubes();
			// Fonts
			SuperFont=new Microsoft.DirectX.Direct3D.Font(Dev,new System.Drawing.Font("Times",20));
			// Sound
			InitSound();
		}

		private void resetGame() {
			// Only the inner play area is cleared, so the border cubes survive every reset.
			for(int i=1;i<11;i++) 
				for(int j=1;j<19;j++) grid[i,j]=null;
			nBlock=null;
			cBlock=null;
			this.GameSpeed=DGameSpeed;
			PlayRndSound(SStartGame);
			score=0;
			gameState=GameState.StartGame;
		}

		private void GameOver() {
			gameState=GameState.GameOver;
			PlayRndSound(SGameOver);
		}

		protected override void OnKeyDown(KeyEventArgs e) {
			GameState newState;			
			// The new state is computed first and assigned after the switch, so the GameOver
			// branch ends in StartGame even though enterHighScore briefly sets HighScore.
			newState=gameState;
			if(e.KeyCode==Keys.F)
				FPSShow=!FPSShow;
			else if(e.KeyCode==Keys.Escape)
				showSettings();
			else if(e.KeyCode!=Keys.C) {
				switch(gameState) {
					case GameState.Playing:
						if(cBlock!=null) {
							if(e.KeyCode==Keys.Left) {
								cBlock.MoveX(-1,this.grid);
								PlayRndSound(SMove);
							}
							if(e.KeyCode==Keys.Right) {
								cBlock.MoveX(1,this.grid);
								PlayRndSound(SMove);
							}
							if(e.KeyCode==Keys.Up) {
								cBlock.Rotate(this.grid);
								PlayRndSound(SRotate);
							}
							if(e.KeyCode==Keys.Down) {
								cBlock.Lower(this.grid);
								PlayRndSound(SMove);
							}
							if(e.KeyCode==Keys.Space) {
								cBlock.Drop(this.grid);
								PlayRndSound(SDrop);
								// After Drop the block cannot be lowered, so this call fixes it at
								// once; tickNow then makes the next step come 500 ms sooner than
								// usual, e.g. after 500 ms when GameSpeed is 1000.
								blockTimeTrigger();
								tickNow();
							}
						}
						if(e.KeyCode==Keys.P) 
							newState=GameState.Paused;
						break;
					case GameState.Paused:
						if(e.KeyCode==Keys.P)
							newState=GameState.Playing;
						break;
					case GameState.StartGame:
						newState=GameState.Playing;
						break;
					case GameState.GameOver:
						enterHighScore();
						newState=GameState.StartGame;
						break;
				}
			}
			gameState=newState;
			base.OnKeyDown (e);
		}

		/// <summary>
		/// Spawns when no block is falling, otherwise lowers it; a block that cannot move is fixed
		/// into the grid and rows are checked. A freshly spawned block that does not fit ends the
		/// game.
		/// </summary>
		private void blockTimeTrigger() {
			if(cBlock==null)
				spawnBlock();
			else {
				if(!cBlock.Lower(this.grid)) {
					cBlock.Fix(this.grid);
					cBlock=null;
					checkLines();
				}
			}
			lastTrigger=Environment.TickCount;
			if(cBlock!=null && !cBlock.CheckFit(this.grid))
				GameOver();
		}

		private void tickNow() {
			// Backdates the last trigger by 500 ms so the next descent step arrives early.
			lastTrigger=Environment.TickCount-500;
		}

		private void spawnBlock() {
			// On the first spawn no preview exists yet, so one is created before being promoted.
			if(nBlock==null) nBlock=Block.getRandomBlock(this.Dev);
			cBlock=nBlock;
			cBlock.setPreview(false);
			nBlock=Block.getRandomBlock(this.Dev);
			nBlock.setPreview(true);
		}

		private void checkLines() {
			int n=0;
			bool solid;
			// Scans play rows 1..18 over columns 1..10; a row is full only when every cell is
			// non-null.
			for(int i=1;i<19;i++) {
				solid=true;
				for(int j=1;j<11;j++)
					if(grid[j,i]==null) solid=false;
				lines[i]=solid;
				if(solid)
					n++;
			}
			if(dLines=n>0) 
				if(n==1) PlayRndSound(this.SLine);
				if(n>1) PlayRndSound(this.SMultiLine);
			// The speed-up is applied once per clearing move, whatever the number of rows.
			if(dLines) GameSpeed*=getTimeAdjustValue();
			long s=0;
			// Each extra row is worth 50 more than the one before: three rows score 50+100+150 =
			// 300.
			for(int i=0;i<n;i++) {
				s+=50;
				score+=s;
			}
			dLineTick=Environment.TickCount;
		}

		/// <summary>
		/// Checks only the inner area and is used for the bonus after rows drop.
		/// </summary>
		private bool GridIsEmpty() {
			bool rt=true;
			for(int i=1;i<11;i++)
				for(int j=1;j<19;j++)
					rt&=(grid[i,j]==null);
			return rt;
		}

		private void dropLine(int y) {
			// Copies each row i-1 into row i for i from y down to 2, then updates cube positions
			// to their new cells.
			for(int i=y;i>1;i--) {
				for(int j=1;j<11;j++)
					grid[j,i]=grid[j,i-1];
			}
			setGridCubes();
		}

		private string getInfoText() {
			int PhraseCount=9; // Number of phrases
			string[] s=new string[PhraseCount];
			s[0]="Welcome to CubeTris!";
			s[1]="Press Escape to select difficulty";
			s[2]="Press C to reset Camera";
			s[3]="Drag left mouse button to move Board";
			s[4]="Drag right mouse button to rotate Board";
			s[5]="Drag middle mouse button to bring near and spin";
			s[6]="Made By Jane Doe in C# and Managed DirectX 9";
			s[7]="http://games.example/cubetris";
			s[8]="Current Difficulty : "+getDiffString(this.Diff);
			// The phrase changes every 3000 ms; masking with int.MaxValue keeps the index
			// non-negative after TickCount wraps, e.g. tick 10000 gives 3.
			int i=((Environment.TickCount & int.MaxValue)/3000) % PhraseCount;
			return s[i];
		}
		#region SOUND
		private void InitSound() {
			// Create SoundBuffers
			SDev=new Microsoft.DirectX.DirectSound.Device();
			// Normal cooperative level lets the buffers play while this window has focus.
			SDev.SetCooperativeLevel(this,CooperativeLevel.Normal);
			// Allocate Memory
			SGameOver=new SecondaryBuffer[1];
			SLine=new SecondaryBuffer[4];
			SMove=new SecondaryBuffer[2];
			SRotate=new SecondaryBuffer[1];
			SStartGame=new SecondaryBuffer[1];
			SDrop=new SecondaryBuffer[1];
			SMultiLine=new SecondaryBuffer[6];
			// Load Sounds
			SGameOver[0]=new SecondaryBuffer(@"sounds\gameover.wav",SDev);
			SLine[0]=new SecondaryBuffer(@"sounds\line0.wav",SDev);
			SLine[1]=new SecondaryBuffer(@"sounds\line1.wav",SDev);
			SLine[2]=new SecondaryBuffer(@"sounds\line2.wav",SDev);
			SLine[3]=new SecondaryBuffer(@"sounds\line3.wav",SDev);
			SMove[0]=new SecondaryBuffer(@"sounds\move0.wav",SDev);
			SMove[1]=new SecondaryBuffer(@"sounds\move1.wav",SDev);
			SRotate[0]=new SecondaryBuffer(@"sounds\rotate0.wav",SDev);
			SStartGame[0]=new SecondaryBuffer(@"sounds\start.wav",SDev);
			SDrop[0]=new SecondaryBuffer(@"sounds\drop0.wav",SDev);
			SMultiLine[0]=new SecondaryBuffer(@"sounds\multiline0.wav",SDev);
			SMultiLine[1]=new SecondaryBuffer(@"sounds\multiline1.wav",SDev);
			SMultiLine[2]=new SecondaryBuffer(@"sounds\multiline2.wav",SDev);
			SMultiLine[3]=new SecondaryBuffer(@"sounds\multiline3.wav",SDev);
			SMultiLine[4]=new SecondaryBuffer(@"sounds\multiline4.wav",SDev);
			SMultiLine[5]=new SecondaryBuffer(@"sounds\multiline5.wav",SDev);
		}
		public void setSound(bool value) {
			this.SoundOpt=value;
			// Stores the choice as "on" or "off" under HKCU\Software\<regtitle>.
			RegistryKey HKCU=Registry.CurrentUser;
			HKCU=HKCU.OpenSubKey("Software",true);
			HKCU=HKCU.CreateSubKey(regtitle);
			HKCU.SetValue("sound",value ? "on" : "off");
			HKCU.Close();
		}

		private void PlayRndSound(SecondaryBuffer[] sound) {
				if(!SoundOpt) return;
			try {
				Random r=new Random(Environment.TickCount);
				int i=r.Next(sound.Length);
				// Rewinding first makes a sound that is still playing restart from the beginning;
				// DirectX errors are ignored so sound never stops the game.
				sound[i].SetCurrentPosition(0);
				sound[i].Play(0,BufferPlayFlags.Default);
			}
			catch(DirectXException) {
			}

		}
		#endregion
		/// <summary>
		/// Maps cell (i,j) to world (-6+i, 9-j); e.g. cell (0,0) sits at (-6,9) and row 19 at y =
		/// -10.
		/// </summary>
		private void setGridCubes() {
			for(int i=0;i<12;i++)
				for(int j=0;j<20;j++) {
					if(grid[i,j]!=null) {
						grid[i,j].x=-6+i;
						grid[i,j].y=9-j;
					}
				}
		}

		protected override void OnResize(EventArgs e) {
			// Rewrites the background quad so it matches the new client size.
			if(vertexBuffer!=null)
				onCreateVertexBuffer(vertexBuffer,null);
			base.OnResize(e);
		}

		protected override void RenderScene() {
			// The background uses pretransformed vertices, so World does not affect it; World is
			// reset to identity before the text is drawn.
			Dev.SetTexture(0,bgText);
			Dev.SetStreamSource(0,vertexBuffer,0);
			Dev.VertexFormat=CustomVertex.TransformedTextured.Format;
			Dev.DrawPrimitives(PrimitiveType.TriangleStrip,0,2);
			Dev.Transform.World=Matrix.Identity;
			this.RenderText(getInfoText(),this.dFont,30,ClientRectangle.Bottom-40,Color.White,Color.Navy,true,false,0,Color.Black);
			if(FPSShow) dFont.DrawText(null,"FPS : "+FPSVal,ClientRectangle,DrawTextFormat.Bottom | DrawTextFormat.Right, Color.Black);
			RenderGame();
			switch(gameState) {
				case GameState.Playing:
					// Timing only advances while Playing, but lastTrigger is not adjusted on
					// resume, so after a long pause a step fires immediately.
					if(Environment.TickCount-lastTrigger>GameSpeed) this.blockTimeTrigger();
					if(nBlock!=null) RenderNextBlock();
					this.RenderText("Score : "+score,SuperFont,30,27,Color.White,Color.Navy,true,true,3,Color.Gray);
					break;
				case GameState.GameOver:
					this.RenderText("Score : "+score,SuperFont,30,27,Color.White,Color.Navy,true,true,3,Color.Gray);
					this.RenderText("Game Over!\n\nPress Any Key",SuperFont,30,60,Color.White,Color.OrangeRed,true,true,3,Color.Gray);
					break;
				case GameState.StartGame:
					this.RenderText("CubeTris!\n\nPress Any Key to start!",SuperFont,30,27,Color.White,Color.Navy,true,true,3,Color.Gray);
					break;
				case GameState.Paused:
					this.RenderText("Score : "+score,SuperFont,30,27,Color.White,Color.Navy,true,true,3,Color.Gray);
					if(nBlock!=null) RenderNextBlock();
					this.RenderText("Game Paused.\nPress P to Continue.",SuperFont,30,60,Color.White,Color.Navy,true,true,3,Color.Gray);
					break;
			}
		}

		protected void RenderGame() {
			if(dLines) {
				// Fade progress is elapsed time over half a game tick: with GameSpeed 1000, 250 ms
				// gives tn 0.5 and grey 127.
				float t=(float)(Environment.TickCount-dLineTick);
				float tn=t/(GameSpeed*0.5f);
				if(tn>1) {
					// Flagged rows are dropped in ascending order; dropping row i only moves rows
					// above it, and those with smaller indices are already handled, so the
					// remaining flags still point at the right rows.
					for(int i=1;i<20;i++)
						if(lines[i]) dropLine(i);
					this.dLines=false;
					if(this.GridIsEmpty()) score+=BonusScore;
				}
				else {
					int bn=(int)(255*tn);
					for(int i=1;i<20;i++)
						if(lines[i])
							for(int j=1;j<11;j++) grid[j,i].diffuseColor=Color.FromArgb(bn,bn,bn);
				}
			}
			Dev.Transform.World=World;
			for(int i=0;i<12;i++)
				for(int j=0;j<20;j++) {
					if(grid[i,j]!=null) grid[i,j].render();
					if(extraCubes[i,j]!=null) extraCubes[i,j].render();
				}
			if(cBlock!=null) cBlock.render();
		}

		protected void RenderNextBlock() {
			Matrix om;
			// Three sine wobbles with periods of 3, 2 and 4 seconds and an amplitude of 0.25
			// radians spin the preview, which is placed at (0,5,15).
			float tn=Environment.TickCount % 3000;
			float v1=(float)Math.Sin(2*Math.PI*tn/3000)*0.25f;
			tn=Environment.TickCount % 2000;
			float v2=(float)Math.Sin(2*Math.PI*tn/2000)*0.25f;
			tn=Environment.TickCount % 4000;
			float v3=(float)Math.Sin(2*Math.PI*tn/4000)*0.25f;
			om=Matrix.RotationYawPitchRoll(v2,v3,v1);
			om.Multiply(Matrix.Translation(0,5,15));
			Dev.Transform.World=om;
			nBlock.render();
		}


		protected override void CreateVertexBuffers() {
			// The grid cubes rebuild their own buffers, and the background buffer is recreated
			// with room for 100 vertices, of which only four are written.
			foreach(object o in grid) 
				if(o is D3DCube.CoolCube)  ((D3DCube.CoolCube)o).createVertexBuffer();
			if(vertexBuffer!=null) vertexBuffer.Dispose();
			vertexBuffer=new VertexBuffer(typeof(CustomVertex.TransformedTextured),100,Dev,Usage.None,CustomVertex.TransformedTextured.Format,Pool.Default);
			// The Created handler refills the buffer whenever it is recreated; it is also called
			// directly for the first fill.
			vertexBuffer.Created+=new EventHandler(this.onCreateVertexBuffer);
			onCreateVertexBuffer(vertexBuffer,null);
		}

		/// <summary>
		/// Writes four vertices at depth 1 as a two-triangle strip covering the whole client area,
		/// with texture coordinates mapping the full image.
		/// </summary>
		private void onCreateVertexBuffer(object sender,EventArgs e) {
			// Validate the sender
			if(!(sender is VertexBuffer))
				throw new System.ArgumentException("The sender must be a VertexBuffer","sender");

			VertexBuffer vertexbuffer=(VertexBuffer)sender;

			// Set the vertex data
			GraphicsStream stm=vertexbuffer.Lock(0,0,LockFlags.None);

			// create the vertex data
			// Create our custom vertices
			CustomVertex.TransformedTextured[] verts=new CustomVertex.TransformedTextured[100];
			int width=this.ClientSize.Width;
			int height=this.ClientSize.Height;
			verts[0].X=0;
			verts[0].Y=height;
			verts[0].Z=1;
			verts[0].Tu=0;
			verts[0].Tv=1;
			verts[1].X=0;
			verts[1].Y=0;
			verts[1].Z=1;
			verts[1].Tu=0;
			verts[1].Tv=0;
			verts[2].X=width;
			verts[2].Y=height;
			verts[2].Z=1;
			verts[2].Tu=1;
			verts[2].Tv=1;
			verts[3].X=width;
			verts[3].Y=0;
			verts[3].Z=1;
			verts[3].Tu=1;
			verts[3].Tv=0;
			stm.Write(verts);
			vertexbuffer.Unlock();
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove (e);
			// World is rebuilt on every mouse move from the base class camera fields: rotation
			// first, then translation.
			World=Matrix.RotationYawPitchRoll(this.camx,this.camy,this.camz);
			World.Multiply(Matrix.Translation(this.camx2,this.camy2,this.camz2));
		}
	}
}
