// Stand-in for Managed DirectX 9 (Microsoft.DirectX), which cannot be had or run here:
// only what CubeTris calls, with the real math of Direct3D's left-handed, row-vector matrices.
using System;
using Numerics=System.Numerics;

namespace Microsoft.DirectX {
	public class DirectXException : Exception {
	}

	public struct Vector3 {
		internal Numerics.Vector3 v;

		public Vector3(float x,float y,float z) {
			v=new Numerics.Vector3(x,y,z);
		}
	}

	public struct Matrix {
		private Numerics.Matrix4x4 m;

		private Matrix(Numerics.Matrix4x4 m) {
			this.m=m;
		}

		public static Matrix Identity {
			get { return new Matrix(Numerics.Matrix4x4.Identity); }
		}

		public static Matrix Multiply(Matrix left,Matrix right) {
			return new Matrix(left.m*right.m);
		}

		public void Multiply(Matrix right) {
			m=m*right.m;
		}

		public static Matrix Translation(float x,float y,float z) {
			return new Matrix(Numerics.Matrix4x4.CreateTranslation(x,y,z));
		}

		public static Matrix RotationYawPitchRoll(float yaw,float pitch,float roll) {
			return new Matrix(Numerics.Matrix4x4.CreateFromYawPitchRoll(yaw,pitch,roll));
		}

		public static Matrix LookAtLH(Vector3 cameraPosition,Vector3 cameraTarget,Vector3 cameraUpVector) {
			// the right-handed look-at from the eye away from the target is the left-handed one towards it
			return new Matrix(Numerics.Matrix4x4.CreateLookAt(cameraPosition.v,2*cameraPosition.v-cameraTarget.v,cameraUpVector.v));
		}

		public static Matrix PerspectiveFovLH(float fieldOfViewY,float aspectRatio,float znearPlane,float zfarPlane) {
			float ys=1/(float)Math.Tan(fieldOfViewY/2);
			float zs=zfarPlane/(zfarPlane-znearPlane);
			return new Matrix(new Numerics.Matrix4x4(ys/aspectRatio,0,0,0, 0,ys,0,0, 0,0,zs,1, 0,0,-znearPlane*zs,0));
		}
	}

	public class GraphicsStream {
		private Array target;
		private int position=0;

		internal GraphicsStream(Array target) {
			this.target=target;
		}

		public void Write(Array value) {
			Array.Copy(value,0,target,position,value.Length);
			position+=value.Length;
		}
	}
}
