using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.DirectX.DirectSound;
using D3DCube;
using Xunit;

namespace CubeTris.Tests {
	public class GameTests {
		[Fact]
		public void MainShowsTheSettingsThenTheGameAtTheChosenDifficulty() {
			string title=null;
			int diff=0;
			Timer t=Game.Watch(delegate {
				SettingWindow s=Game.Open<SettingWindow>();
				CubeTrisWindow w=Game.Open<CubeTrisWindow>();
				if(s!=null) {
					Game.Child<ComboBox>(s,null).SelectedIndex=4;
					Game.Child<Button>(s,"OK").PerformClick();
				} else if(w!=null && w.Visible) {
					title=w.Text;
					diff=(int)Game.Get(w,"Diff");
					w.Close();
				}
			});
			CubeTrisWindow.Main();
			t.Dispose();
			Assert.Equal("CubeTris!",title);
			Assert.Equal(4,diff);
		}

		[Fact]
		public void SettingsHandTheDifficultyAndSoundToTheWindowAndQuitHandsMinusOne() {
			using(Game g=new Game()) {
				SettingWindow s=new SettingWindow(g.W);
				s.Show();
				s.setDiff(5);
				Assert.Equal("MC Escher",Game.Child<ComboBox>(s,null).Text);
				Game.Child<CheckBox>(s,"Sound").Checked=false;
				Game.Child<Button>(s,"OK").PerformClick();
				Assert.False(s.Created);
				Assert.Equal(5,g["Diff"]);
				Assert.Equal(false,g["SoundOpt"]);

				s=new SettingWindow(g.W);
				s.Show();
				Assert.False(Game.Child<CheckBox>(s,"Sound").Checked);
				Assert.Equal("Normal",Game.Child<ComboBox>(s,null).Text);
				Game.Child<CheckBox>(s,"Sound").Checked=true;
				Game.Child<Button>(s,"OK").PerformClick();
				Assert.Equal(2,g["Diff"]);

				s=new SettingWindow(g.W);
				s.Show();
				Assert.True(Game.Child<CheckBox>(s,"Sound").Checked);
				Game.Child<Button>(s,"Quit").PerformClick();
				Assert.Equal(-1,g["Diff"]);
			}
		}

		[Fact]
		public void EscapeOpensTheSettingsANewDifficultyResetsTheGameAndQuitClosesIt() {
			using(Game g=new Game()) {
				g.Key(Keys.Enter);
				g.Tick();
				g["score"]=100L;
				string button="OK";
				Timer t=Game.Watch(delegate {
					SettingWindow s=Game.Open<SettingWindow>();
					if(s==null) return;
					Game.Child<ComboBox>(s,null).SelectedIndex=3;
					Game.Child<Button>(s,button).PerformClick();
				});
				g.Key(Keys.Escape);
				Assert.Equal(3,g["Diff"]);
				Assert.Equal(0L,g["score"]);
				Assert.Null(g.Block);
				button="Quit";
				g.Key(Keys.Escape);
				t.Dispose();
				Assert.False(g.W.Created);
			}
		}

		[Fact]
		public void KeysMoveRotateLowerAndDropThePieceAndWallsAndPiecesStopIt() {
			using(Game g=new Game()) {
				g.Key(Keys.A);
				Assert.Equal(CubeTrisWindow.GameState.Playing,g["gameState"]);
				g.Tick();
				Assert.NotNull(g.Block);
				Assert.NotNull(g["nBlock"]);

				g.Block=new Block7(g.Dev);
				g.Key(Keys.Left);
				g.Key(Keys.Down);
				Assert.Equal(3,Game.Get(g.Block,"x"));
				Assert.Equal(2,Game.Get(g.Block,"y"));
				g.Fill(4,3);
				g.Key(Keys.Up);
				Assert.NotNull(((CoolCube[,])Game.Get(g.Block,"cubes"))[2,3]);
				g.Grid[3,4]=null;
				g.Key(Keys.Up);
				Assert.NotNull(((CoolCube[,])Game.Get(g.Block,"cubes"))[0,2]);
				for(int i=0;i<5;i++) g.Key(Keys.Left);
				Assert.Equal(1,Game.Get(g.Block,"x"));
				g.Fill(17,3);
				g.Key(Keys.Space);
				Assert.Null(g.Block);
				Assert.True(Enumerable.Range(1,4).All(c => g.Grid[c,16]!=null));

				g.Tick();
				g.Tick();
				Assert.Equal(2,Game.Get(g.Block,"y"));

				g.Block=new Block1(g.Dev);
				for(int i=0;i<5;i++) g.Key(Keys.Right);
				CoolCube first=((CoolCube[,])Game.Get(g.Block,"cubes"))[0,0];
				g.Key(Keys.Up);
				Assert.Same(first,((CoolCube[,])Game.Get(g.Block,"cubes"))[1,0]);
			}
		}

		[Fact]
		public void FullRowsAreScoredClearedAndDroppedAndAnEmptyBoardGetsTheBonus() {
			using(Game g=new Game()) {
				g.Key(Keys.A);
				for(int row=15;row<19;row++) g.Fill(row,1,2,3,4,5,7,8,9,10);
				g.Block=new Block7(g.Dev);
				g.Key(Keys.Space);
				g["dLineTick"]=double.MinValue;
				g.Render();
				Assert.Equal(1500L,g["score"]);
				Assert.Equal(975f,g["GameSpeed"]);

				g.Fill(18,4,5,6,7);
				g.Fill(17,1,2,3,8,9,10);
				g.Block=new Block7(g.Dev);
				g.Key(Keys.Up);
				g.Key(Keys.Space);
				g["dLineTick"]=double.MinValue;
				g.Render();
				Assert.Equal(1550L,g["score"]);
				Assert.True(Enumerable.Range(1,10).All(c => (g.Grid[c,18]!=null)==(c>3 && c<8)));
				Assert.Null(g.Grid[4,17]);
			}
		}

		[Fact]
		public void PStopsTheGameUntilPressedAgain() {
			using(Game g=new Game()) {
				g.Key(Keys.A);
				g.Block=new Block7(g.Dev);
				g.Key(Keys.P);
				g.Key(Keys.Left);
				g.Tick();
				Assert.Equal(CubeTrisWindow.GameState.Paused,g["gameState"]);
				Assert.Equal(4,Game.Get(g.Block,"x"));
				Assert.Equal(1,Game.Get(g.Block,"y"));
				g.Key(Keys.P);
				g.Key(Keys.Left);
				Assert.Equal(3,Game.Get(g.Block,"x"));
			}
		}

		[Fact]
		public void APieceThatDoesNotFitEndsTheGameAndTheNextKeyShowsTheHighScores() {
			using(Game g=new Game()) {
				g.Key(Keys.A);
				g.Fill(2,1,2,3,4,5,6,7,8,9,10);
				g.Tick();
				Assert.Equal(CubeTrisWindow.GameState.GameOver,g["gameState"]);
				string title=null;
				Timer t=Game.Watch(delegate {
					HighScores h=Game.Open<HighScores>();
					if(h==null) return;
					title=h.Text;
					h.Close();
				});
				g.Key(Keys.A);
				t.Dispose();
				Assert.Equal("High Scores : Normal",title);
				Assert.Equal(CubeTrisWindow.GameState.StartGame,g["gameState"]);
				Assert.Null(g.Grid[1,2]);
			}
		}

		static HighScores Scores(long score,int diff,string name) {
			HighScores h=new HighScores();
			h.Show("CubeTrisTest",score,diff);
			if(name!=null) {
				Game.Child<TextBox>(h,null).Text=name;
				Game.Child<Button>(h,"OK").PerformClick();
			}
			return h;
		}

		static string[] Table(HighScores h) {
			return Game.Child<ListBox>(h,null).Items.Cast<string>().ToArray();
		}

		[Fact]
		public void AGoodScoreIsStoredInItsPlaceForItsDifficultyAndAnEmptyNameIsNot() {
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\CubeTrisTest",false);
			HighScores h=Scores(300,2," ");
			Assert.True(h.Active);
			Assert.Empty(Table(h));
			Game.Child<TextBox>(h,null).Text="Ann";
			Game.Child<Button>(h,"OK").PerformClick();
			h.Close();
			Assert.False(h.Active);

			h=Scores(500,2,"Bob");
			Assert.Equal(new[] {"1. Bob : 500","2. Ann : 300"},Table(h));
			h.Close();
			h=Scores(400,3,null);
			Assert.Empty(Table(h));
			h.Close();

			for(int i=0;i<8;i++) Scores(100+i,2,"P"+i).Close();
			h=Scores(100,2,null);
			Assert.Equal("10. P0 : 100",Table(h)[9]);
			Assert.False(Game.Child<TextBox>(h,null).Visible);
			h.Close();
		}

		[Fact]
		public void DraggingMovesTheCameraWhichIsKeptForTheNextStartAndCResetsIt() {
			float camx2;
			using(Game g=new Game()) {
				g.Key(Keys.C);
				foreach(MouseButtons b in new[] {MouseButtons.Left,MouseButtons.Right,MouseButtons.Middle}) {
					g.Mouse("Down",b,10,10);
					g.Mouse("Move",b,74,10);
					g.Mouse("Up",b,74,10);
				}
				camx2=(float)g["camx2"];
				Assert.NotEqual(0f,camx2);
				Assert.NotEqual(0f,g["camx"]);
				Assert.NotEqual(0f,g["camz"]);
			}
			using(Game g=new Game()) {
				Assert.Equal(camx2,(float)g["camx2"],4);
				g.Key(Keys.C);
			}
			using(Game g=new Game())
				Assert.Equal(0f,g["camx2"]);
		}

		static bool Lit(Bitmap b,Rectangle r) {
			for(int x=r.Left;x<r.Right;x++)
				for(int y=r.Top;y<r.Bottom;y++)
					if(b.GetPixel(x,y).ToArgb()!=Color.Black.ToArgb()) return true;
			return false;
		}

		[Fact]
		public void EachFrameClearsAndDrawsTheStateTextAndTheInfoLine() {
			using(Game g=new Game()) {
				g.Render();
				Bitmap b=(Bitmap)Game.Get(g.Dev,"backBuffer");
				Assert.Equal(g.W.ClientSize,b.Size);
				Assert.True(Lit(b,new Rectangle(30,27,100,30)));
				Assert.True(Lit(b,new Rectangle(30,g.W.ClientSize.Height-40,100,15)));
				Assert.False(Lit(b,new Rectangle(g.W.ClientSize.Width-100,100,100,100)));
				Assert.Equal(16,g.W.Icon.Width);
			}
		}

		static bool Playing(Game g,string sounds) {
			return ((SecondaryBuffer[])g[sounds]).Any(s => (bool)Game.Get(s,"playing"));
		}

		[Fact]
		public void GameEventsPlayTheirSoundsOnlyWhenSoundIsOn() {
			using(Game g=new Game()) {
				Assert.True(Playing(g,"SStartGame"));
				g.Key(Keys.A);
				g.Block=new Block7(g.Dev);
				g.Key(Keys.Up);
				Assert.True(Playing(g,"SRotate"));
				g.W.setSound(false);
				g.Key(Keys.Left);
				Assert.False(Playing(g,"SMove"));
				g.W.setSound(true);
				g.Key(Keys.Left);
				Assert.True(Playing(g,"SMove"));
			}
		}
	}
}
