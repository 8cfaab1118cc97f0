/*
 * Collects debug lines through static calls and draws them after the camera renders, using the
 * single instance registered in Awake. One-shot jobs are drawn once and cleared each frame;
 * permanent jobs are redrawn every frame until ClearPermanent. Unity calls OnPostRender only on
 * scripts attached to a camera, so this component must sit on one.
 */
using UnityEngine;
using System.Collections.Generic;

public class VectorLayer:MonoBehaviour{

	public static VectorLayer inst;

	GameObject obj;
	MeshRenderer render;
	Material mat;

	// normally you would zero this out
	// but for the debug viewer we have to offset it
	// to where the camera was for a particular level
	[HideInInspector]	public Vector3 offset;
	
	//--------------------------
	// Self managed drawings
	//--------------------------
	List<VectorDrawing> jobs;
	List<VectorDrawing> permanentJobs;

	public bool disabled;

	void Awake(){

		jobs = new List<VectorDrawing>();
		permanentJobs = new List<VectorDrawing>();
		
		obj = new GameObject("Debug");
		obj.transform.position = new Vector3(0, 0, -9);
		render = obj.AddComponent<MeshRenderer>();
		render.material = mat = new Material(Shader.Find("Sprites/Default"));
		
		inst = this;
	}

	void Update () {

	}

	void OnPostRender(){ 

		// While disabled, transient jobs are discarded each frame instead of piling up; permanent
		// jobs are kept.
		if(disabled && jobs != null) jobs.Clear();
		if(disabled || gameObject == null || jobs == null) return;

		GL.PushMatrix ();
		mat.SetPass(0);
		
		GL.LoadProjectionMatrix(Camera.main.projectionMatrix);

		foreach (var item in jobs) {
			item.Draw();
		}

		foreach (var item in permanentJobs) {
			item.Draw();
		}

		jobs.Clear();

		GL.PopMatrix();
	}

	//--------------------------
	// Clears
	//--------------------------
	public static void ClearPermanent(){
		inst.permanentJobs.Clear();
	}

	public static void Line(Vector3 a, Vector3 b, Color c, float width = 0, bool permanent = false){

		// offset is added when the line is queued, so changing it later does not move lines
		// already stored.
		VectorLine line = new VectorLine(c, new Vector3[2]{ a + inst.offset, b + inst.offset }, width);

		if(!permanent)
			inst.jobs.Add(line);
		else
			inst.permanentJobs.Add(line);
	}

	public static void Rectangle(Rect rect, Color c, float width = 0, bool permanent = false){

		// Five points, the fifth repeating the first, so the outline closes; Rect(0,0,2,1) traces
		// (0,0),(2,0),(2,1),(0,1),(0,0).
		VectorLine line = new VectorLine(c, new Vector3[5]{ 
			new Vector3(rect.x, rect.y) + inst.offset, 
			new Vector3(rect.x + rect.width, rect.y) + inst.offset, 
			new Vector3(rect.x + rect.width, rect.y + rect.height) + inst.offset, 
			new Vector3(rect.x, rect.y + rect.height) + inst.offset, 
			new Vector3(rect.x, rect.y) + inst.offset 
		}, width);

		if(!permanent)
			inst.jobs.Add(line);
		else
			inst.permanentJobs.Add(line);

	}
}
