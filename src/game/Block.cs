/*
 * Defines falling pieces for a stacking game, each a 4x4 local array of CoolCube cells placed at
 * offset (X, Y) in a caller-owned playfield array where null means empty. getRandomBlock creates
 * one of seven shapes. Lower, MoveX, Drop and Rotate test the playfield before moving the piece,
 * and Fix copies its cells into the playfield once it lands. Changes to X, Y, the preview flag or
 * the cell array go through setGridCubes, which recomputes each cube's world position for render.
 * All instances share one static texture.
 */
using Microsoft.DirectX.Direct3D;
using System;
using Microsoft.DirectX;
using D3DCube;

namespace CubeTris{
	 public class Block {
		 private const string TextureFile = "block.bmp";
		 
		 /// <summary>
		 /// Shared by every block: it is created with the device passed to the first constructor
		 /// and reused afterwards.
		 /// </summary>
		 protected static Texture blockText = null;
		 protected Device Dev;
		 /// <summary>
		 /// Indexed [column, row] in the piece's own space; rows grow downward, matching Y in the
		 /// playfield.
		 /// </summary>
		 protected D3DCube.CoolCube[,] cubes = new D3DCube.CoolCube[4,4];
		 protected bool previewMode;
		 private static Random R;
		 
		 
		 protected int x = 0;
		 /// <summary>
		 /// Setting X or Y repositions the cubes; assigning the fields x or y directly does not.
		 /// </summary>
		 protected int X {
			 get { return x; }
			 set { x = value; setGridCubes(); }
		 }
		 protected int y = 1;
		 protected int Y {
			 get { return y; }
			 set { y = value; setGridCubes(); }
		 }
		 /// <summary>
		 /// Rotation centre in local cells. With cubePivot true the piece turns about the centre of
		 /// this cell; with false it turns about the corner above and left of it.
		 /// </summary>
		 protected int pivotX = 1;
		 protected int pivotY = 1;
		 protected bool cubePivot = false;
		 protected System.Drawing.Color c = System.Drawing.Color.Black;
		 
		 
		 protected Block(Device Dev) {
			 // load texture if needed
			 if ( blockText == null ) {
				 blockText = TextureLoader.FromFile(Dev, TextureFile);
			 }
			 blockText.AutoGenerateFilterType = TextureFilter.Linear;
			 
			 // set Dev
			 this.Dev = Dev;
		 }
		 
		 public static Block getRandomBlock(Device Dev) {
			 if ( R == null ) {
				 // Seeded once, from the tick count, on first use.
				 R = new Random(System.Environment.TickCount);
			 }
			 
			 // Next(7) yields 0 to 6, which map to Block1 through Block7.
			 int n = R.Next(7);
			 if (n==0) {
				 return new Block1(Dev);
			 }else if (n==1) {
				 return new Block2(Dev);
			 }else if (n==2) {
				 return new Block3(Dev);
			 }else if (n==3) {
				 return new Block4(Dev);
			 }else if (n==4) {
				 return new Block5(Dev);
			 }else if (n==5) {
				 return new Block6(Dev);
			 }else if (n==6) {
				 return new Block7(Dev);
			 }else {
				 return new BlockX(Dev);
			 }
		 }
		 
		 /// <summary>
		 /// Builds the rotated layout in a temporary array, so a rejected rotation leaves the piece
		 /// untouched. Each cell's offset from the pivot (vX, vY) maps to (−vY, vX), shifted one
		 /// more column left when cubePivot is false, and cells landing outside the 4x4 array are
		 /// dropped. For example, Block7's column x=2, y=0..3 with pivot (2,2) becomes row y=2 at
		 /// x=3, 2, 1 and 0.
		 /// </summary>
		 public virtual bool Rotate(CoolCube[,] grid) {
			 D3DCube.CoolCube[,] cubesTemp = new D3DCube.CoolCube[4,4];
			 
			 for (int x=0; x<4;x++) {
				for (int y=0; y<4;y++){
					int vX = x-pivotX;
					int vY = y-pivotY;
					int tX = (cubePivot?0:-1)-vY;
					int tY = vX;
					vX = tX+pivotX;
					vY = tY+pivotY;
					if ( vX >= 0 && vY >= 0 && vX < 4 && vY < 4) {
						cubesTemp[vX,vY] = cubes[x,y];
					}
				}
			}
			
			bool p = false;
			for( int tx=0; tx<4; tx++) {
				for (int ty=0; ty<4; ty++) {
					// A playfield cell in column 1..11 and row 1..19 rejects the rotation only if
					// occupied; a rotated cube landing anywhere outside that range rejects it
					// outright.
					if ( X+tx > 0 && X+tx < 12 && Y+ty > 0 && Y+ty < 20)
					{
						p |= (cubesTemp[tx,ty] != null && grid[X+tx,Y+ty] != null);
					} else {
						p |= cubesTemp[tx,ty] != null;
					}
				}
			}
			 
			if ( p ) {
				return false;
			}
			
			 cubes = cubesTemp;
			 setGridCubes();
			 return true;
		 }
		 
		 /// <summary>
		 /// The &amp;&amp; test computes playfield indexes only for occupied local cells, but those
		 /// indexes are not bounds-checked, so the piece must lie inside the playfield array.
		 /// </summary>
		 public bool CheckFit(CoolCube[,] grid) {
			for( int tx=0; tx<4; tx++) {
				for (int ty=0; ty<4; ty++) {
					if ( cubes[tx,ty] != null && grid[X+tx,Y+ty] != null ) {
						return false;
					}
				}
			}
			return true;
		 }
		 
		 /// <summary>
		 /// Stores the piece's own CoolCube objects in the playfield and restores their colour to
		 /// c, undoing ColorPlay.
		 /// </summary>
		 public void Fix(CoolCube[,] grid) {
            for (int tx = 0; tx < 4; tx++) {
                for (int ty = 0; ty < 4; ty++) {
                    if (cubes[tx, ty] != null) {
                        grid[X + tx, Y + ty] = cubes[tx, ty];
                    }
                }
            }
            foreach (CoolCube o in cubes) {
                if (o != null) {
                    o.diffuseColor = c;
                }
            }
        }
         /// <summary>
         /// Sets every cube to a grey of 128×v per channel, so v=0.5 gives (64,64,64). Each channel
         /// must stay within 0..255, so v outside roughly 0 to 1.99 makes FromArgb throw.
         /// </summary>
         public void ColorPlay(float v) {
            System.Drawing.Color cd = System.Drawing.Color.FromArgb((int)(128 * v),(int)(128 * v),(int)(128 * v));
            
            foreach (CoolCube o in cubes) {
                if (o != null) {
                    o.diffuseColor = cd;
                }
            }
        }
		
		 /// <summary>
		 /// Preview mode places the cells around the origin instead of at the playfield offset.
		 /// </summary>
		 public void setPreview(bool v) {
			 previewMode = v;
			 setGridCubes();
		 }
		 
		 /// <summary>
		 /// Returns false and stays put if any cube has an occupied cell directly below it;
		 /// otherwise the piece moves down one row.
		 /// </summary>
		 public bool Lower(CoolCube[,] grid) {
			for( int tx=0; tx<4; tx++) {
				for (int ty=0; ty<4; ty++) {
					if ( cubes[tx,ty] != null && grid[X+tx,Y+ty+1] != null ) {
						return false;
					}
				}
			}
			
			Y += 1;
			return true;
		 }
		 
		 /// <summary>
		 /// Probes offsets i = 1, 2, … until some cube would hit an occupied cell, then moves to
		 /// offset i−1, the last free one. For example, an occupied cell two rows below a cube
		 /// stops the probe at i=2 and lowers the piece by 1. The loop ends only when it finds an
		 /// occupied cell, so one must exist below the piece inside the array.
		 /// </summary>
		 public void Drop(CoolCube[,] grid) {
			 bool p= false;
			 int i = 0;
			 while (!p) {
				 i++;
				 for( int tx=0; tx<4; tx++) {
					for (int ty=0; ty<4; ty++) {
						p |= ( cubes[tx,ty] != null && grid[X+tx,Y+ty+i] != null );
					}
				}
			 }
			 Y += i-1;
		 }
		 
		 /// <summary>
		 /// Leaves X unchanged, without signalling, if any cube would overlap an occupied cell
		 /// after the shift.
		 /// </summary>
		 public void MoveX(int dx,CoolCube[,] grid) {
			for( int tx=0; tx<4; tx++) {
				for (int ty=0; ty<4; ty++) {
					if ( cubes[tx,ty] != null && grid[X+dx+tx,Y+ty] != null ) {
						return;
					}
				}
			}
			
			X += dx;
		 }

		 
		 /// <summary>
		 /// Playfield rows grow downward but world y grows upward, hence the negation. For example,
		 /// with X=5 and Y=1, local cell (1,0) lands at world (0, 8); in preview mode the same cell
		 /// sits at (−1, 1).
		 /// </summary>
		 private void setGridCubes() {
			 if ( previewMode ) {
				 for( int x=0; x<4; x++) {
					 for (int y=0; y<4; y++) {
						 if ( cubes[x,y] != null ) {
							 cubes[x,y].x = x-2;
							 cubes[x,y].y = -(y-1);
						 }
					 }
				 }
			 } else {
				 for( int x=0; x<4; x++) {
					 for (int y=0; y<4; y++) {
						 if ( cubes[x,y] != null ) {
							 cubes[x,y].x = x-6 + X;
							 cubes[x,y].y = 9 - (y + Y);
						 }
					 }
				 }
			 }
		 }
		 
		 public void render() {
			 // The type test skips empty (null) cells.
			 foreach(object o in cubes) {
				 if ( o is CoolCube ) {
					 ((CoolCube)o).render();
				 }
			 }
		 }
		
	}
	
	/// <summary>
	/// Six-cube shape that turns about the centre of cell (1,1).
	/// </summary>
	public class BlockX : Block {
		public BlockX(Device Dev) : base(Dev) {
			 c = System.Drawing.Color.Red;
			 cubes[1,0] = new CoolCube(Dev,blockText,c);
			 cubes[2,0] = new CoolCube(Dev,blockText,c);
			 cubes[3,0] = new CoolCube(Dev,blockText,c);
			 cubes[3,1] = new CoolCube(Dev,blockText,c);
			 cubes[2,2] = new CoolCube(Dev,blockText,c);
			 cubes[2,3] = new CoolCube(Dev,blockText,c);
			 X = 5;
			 cubePivot = true;
		}
	}
	
    /// <summary>
    /// Square that turns about the corner shared by its four cells, so rotation maps it onto
    /// itself: (0,0)→(1,0)→(1,1)→(0,1)→(0,0).
    /// </summary>
    public class Block1 : Block {
		public Block1(Device Dev) : base(Dev) {
			 c = System.Drawing.Color.Navy;
			 cubes[0,0] = new CoolCube(Dev,blockText,System.Drawing.Color.Navy);
			 cubes[0,1] = new CoolCube(Dev,blockText,System.Drawing.Color.Navy);
			 cubes[1,1] = new CoolCube(Dev,blockText,System.Drawing.Color.Navy);
			 cubes[1,0] = new CoolCube(Dev,blockText,System.Drawing.Color.Navy);
			 // Set through the property after the cells exist, so setGridCubes can position them.
			 X = 5;
		}
	}
	
    public class Block2 : Block {
		public Block2(Device Dev) : base(Dev) {
			 c = System.Drawing.Color.Green;
			 cubes[1,0] = new CoolCube(Dev,blockText,c);
			 cubes[0,1] = new CoolCube(Dev,blockText,c);
			 cubes[1,1] = new CoolCube(Dev,blockText,c);
			 cubes[2,1] = new CoolCube(Dev,blockText,c);
			 X = 5;
			 cubePivot = true;
		}
	}
	
    public class Block3 : Block {
		public Block3(Device Dev) : base(Dev) {
			 c = System.Drawing.Color.Red;
			 cubes[0,0] = new CoolCube(Dev,blockText,c);
			 cubes[1,0] = new CoolCube(Dev,blockText,c);
			 cubes[1,1] = new CoolCube(Dev,blockText,c);
			 cubes[2,1] = new CoolCube(Dev,blockText,c);
			 X = 5;
			 cubePivot = true;
		}
	}
	
    public class Block4 : Block {
		public Block4(Device Dev) : base(Dev) {
			 c = System.Drawing.Color.Orange;
			 cubes[1,0] = new CoolCube(Dev,blockText,c);
			 cubes[2,0] = new CoolCube(Dev,blockText,c);
			 cubes[0,1] = new CoolCube(Dev,blockText,c);
			 cubes[1,1] = new CoolCube(Dev,blockText,c);
			 X = 5;
			 cubePivot = true;
		}
	}
	
    public class Block5 : Block {
		public Block5(Device Dev) : base(Dev) {
			 c = System.Drawing.Color.Purple;
			 cubes[1,0] = new CoolCube(Dev,blockText,c);
			 cubes[1,1] = new CoolCube(Dev,blockText,c);
			 cubes[0,2] = new CoolCube(Dev,blockText,c);
			 cubes[1,2] = new CoolCube(Dev,blockText,c);
			 X = 5;
			 cubePivot = true;
		}
	}
	
    public class Block6 : Block {
		public Block6(Device Dev) : base(Dev) {
			 c = System.Drawing.Color.HotPink;
			 cubes[0,0] = new CoolCube(Dev,blockText,c);
			 cubes[0,1] = new CoolCube(Dev,blockText,c);
			 cubes[0,2] = new CoolCube(Dev,blockText,c);
			 cubes[1,2] = new CoolCube(Dev,blockText,c);
			 X = 5;
			 cubePivot = true;
		}
	}

    public class Block7 : Block {
		public Block7(Device Dev) : base(Dev) {
			 c = System.Drawing.Color.RosyBrown;
			 cubes[2,0] = new CoolCube(Dev,blockText,c);
			 cubes[2,1] = new CoolCube(Dev,blockText,c);
			 cubes[2,2] = new CoolCube(Dev,blockText,c);
			 cubes[2,3] = new CoolCube(Dev,blockText,c);
			 // Starts one column further left than the other shapes; pivot (2,2) with cubePivot
			 // false turns it about the corner shared by cells (1,1) and (2,2).
			 X = 4;
			 pivotX = 2;
			 pivotY = 2;
		}
	}	

}
