/*
 * Drawings rendered with immediate-mode GL; VectorLine draws a polyline as thin lines, or as quads
 * when width is non-zero. Draw expects the material pass and matrices already set, as VectorLayer
 * does.
 */
using UnityEngine;

public class VectorDrawing{

	public Color c;

	public VectorDrawing (){

	}

	public virtual void Draw(){}
}

public class VectorLine : VectorDrawing{

	public float width;
	public Vector3[] p;

	public VectorLine (Color c, Vector3[] p, float width){

		this.c = c;
		this.p = p;
		this.width = width;
	}

	public override void Draw(){

		int plen = p.Length - 1;

		// do we draw it with skinny lines?
		if(width == 0)
		{
			GL.Begin(GL.LINES);
			GL.Color(c);
	
			for (int i = 0; i < plen; i++)
			{
				GL.Vertex(p[i]);
				GL.Vertex(p[i+1]);
			}
		}
		// otherwise we do it with squares
		else
		{
			GL.Begin(GL.QUADS);
			GL.Color(c);

			for (int i = 0; i < plen; i++)
			{
				// The difference is (dy, -dx), perpendicular to the segment, so each side extends
				// by width and the quad is 2*width thick. Example: (0,0) to (10,0) with width 1
				// gives corners at y 1 and -1.
				Vector3 normal = (new Vector3(p[i+1].y, p[i].x, p[i].z) - new Vector3(p[i].y, p[i+1].x, p[i].z)).normalized * width;
				Vector3 a = new Vector3(p[i].x, p[i].y, p[i].z);
				Vector3 b = new Vector3(p[i+1].x, p[i+1].y, p[i].z);

				GL.Vertex(a - normal);
				GL.Vertex(a + normal);
				GL.Vertex(b + normal);
				GL.Vertex(b - normal);
			}
		}

		GL.End();
	}
}
