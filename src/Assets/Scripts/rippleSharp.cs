/*
 * Animates ripples on a grid mesh using two integer height buffers that take turns holding the
 * previous and the next state. Start maps each mesh vertex to a cell in a grid with cols+1
 * vertices per row, seeds a splash in the centre, and starts a coroutine that steps the buffers
 * and writes them into vertex heights about fps times a second. Splash and GetHeightOffset turn
 * world positions into grid cells through PosToIndexes.
 */
using UnityEngine;
using System.Collections;

public class rippleSharp : MonoBehaviour {

	public int fps = 30;
	public float dampner = 0.999f;
	public float maxWaveHeight = 2;
	public int splashForce = 1000;
	//-------------------------------------
	private int[] buffer1;
	private int[] buffer2;
	/// <summary>
	/// Maps a grid cell index to a mesh vertex index; -1 marks a cell that no vertex landed in.
	/// </summary>
	private int[] vertexIndices;
	private Mesh mesh;
	private Vector3[] vertices;
	private bool swapMe = true;
	public int cols = 128;
	public int rows = 128;



	// Use this for initialization
	void Start () {

		MeshFilter filter = (MeshFilter)GetComponent(typeof(MeshFilter));
		mesh = filter.mesh;
		vertices = mesh.vertices;
		
		buffer1 = new int[vertices.Length];
		buffer2 = new int[vertices.Length];
		
		//Bounds grid dimensions
		Bounds b = mesh.bounds;
		
		float xGap = (b.max.x - b.min.x) / cols;
		float yGap = (b.max.z - b.min.z) / rows;
		
		vertexIndices = new int[vertices.Length];
		
		for(int i=0;i<vertices.Length;i++) {
			vertexIndices[i] = -1;
			buffer1[i] = 0;
			buffer2[i] = 0;
		}
		
		
		for(int i=0;i<vertices.Length;i++) {
			
			float tx = (vertices[i].x - b.min.x) / xGap;
			float ty = (vertices[i].z - b.min.z) / yGap;
			
			// Adding 0.5 rounds to the nearest column. For example, with cols 128, tx 3.9 and ty
			// 2.0 give 2*129+4.4 = 262.4, which becomes cell 262, that is row 2, column 4.
			float index = ty * (cols + 1) + tx + 0.5f;
			
			// Prints when a second vertex maps to a cell that is already taken; the later vertex
			// then replaces the earlier one.
			if(vertexIndices[ (int)index ] >= 0) {
				print("smash");
			}
			
			vertexIndices[ (int)index ] = i;
		}
		
		SplashAtIndex(cols/2, rows/2);
		
		StartCoroutine(IUpdate());

	}

	public void Splash(Vector3 pos){

		int[] indexes = PosToIndexes(pos);

		int x = indexes[0];
		int y = indexes[1];

		SplashAtIndex(x, y);

	}

	void SplashAtIndex(int x, int y){
		// keep the neighbor pixels inside the grid
		x = Mathf.Clamp(x, 1, cols - 1);
		y = Mathf.Clamp(y, 1, rows - 1);

		// With cols 128, cell (64, 64) is 64*129+64 = 8320.
		int index = y * (cols + 1) + x;

		// add splash
		buffer1[index] = splashForce;

		// splash neighbor pixels ( the splash is a bit wider )
		buffer1[index-1] = splashForce;
		buffer1[index+1] = splashForce;

		buffer1[index+(cols+1)] = splashForce;
		buffer1[index+(cols+1)+1] = splashForce;
		buffer1[index+(cols+1)-1] = splashForce;

		buffer1[index-(cols+1)] = splashForce;
		buffer1[index-(cols+1)+1] = splashForce;
		buffer1[index-(cols+1)-1] = splashForce;
	}

	public float GetHeightOffset(Vector3 pos){

		int[] indexes = PosToIndexes(pos);

		int index = indexes[1] * (cols + 1) + indexes[0];

		int vert_index = vertexIndices[index];

		float vertScale = transform.localScale.y;
		// Reads the mesh's current vertices, so the height includes the ripple displacement last
		// written by IUpdate.
		float h = mesh.vertices[vert_index].y * vertScale;

		return h;
	}

	void Update() {
		if(Input.GetKeyDown(KeyCode.Space)){
			Transform target = GameObject.FindGameObjectWithTag("Player").transform;

			int[] indexes = PosToIndexes(target.position);
			SplashAtIndex(indexes[0], indexes[1]);
		}
	}
	
	IEnumerator IUpdate() {
		
		int[] currentBuffer;
		if(swapMe) {
			ProcessRipples(buffer1, buffer2);
			currentBuffer = buffer2;
		}
		else{
			ProcessRipples(buffer2, buffer1);
			currentBuffer = buffer1;
		}
		
		swapMe = !swapMe;
		
		Vector3[] theseVertices = new Vector3[vertices.Length];
		
		for(var i=0;i<currentBuffer.Length;i++) {
			int vertIndex = vertexIndices[i];
			theseVertices[vertIndex] = vertices[vertIndex];
			// A cell holding splashForce lifts its vertex by maxWaveHeight; with the defaults, 500
			// lifts it by 1.
			theseVertices[vertIndex].y += (currentBuffer[i] * 1.0f / splashForce) * maxWaveHeight;			
		}
		
		mesh.vertices = theseVertices;
		
		yield return new WaitForSeconds(1.0f / fps);
		
		StartCoroutine(IUpdate());
		
	}

	private int[] PosToIndexes(Vector3 pos){

		// find corrected local position of the particle
		Vector3 local_pos = transform.InverseTransformPoint(pos);

		local_pos.x += mesh.bounds.size.x*0.5f;
		local_pos.z += mesh.bounds.size.z*0.5f;

		// find x and y coordinates
		Vector3 grid_position = new Vector3(local_pos.x/mesh.bounds.size.x, 0, local_pos.z/mesh.bounds.size.z);

		// find index from grid position
		int x = (int)Mathf.Round(grid_position.x*cols);
		int y = (int)Mathf.Round(grid_position.z*rows);

		// Positions outside the mesh sample the nearest border point.
		x = Mathf.Clamp(x, 0, cols);
		y = Mathf.Clamp(y, 0, rows);

		return new int[2] { x, y };

	}
	
	void ProcessRipples(int[] source, int[] dest) {
		
		int i = 0;
		int a = 0;
		int b = 0;
		
		b = 1;
		// Only inner cells are written; rows 0, rows-1 and rows, and columns 0 and cols, keep
		// their values.
		while(b < rows - 1) {
			a = 1;
			while(a < cols) {
				
				i = b * (cols + 1) + a;
				// Halves the sum of the four neighbours and subtracts the older state held in
				// dest; for example, neighbours 1000, 0, 0, 0 with dest 0 give 500.
				dest[i] = ((source[i-1] + source[i+1] + source[i-(cols+1)] + source[i+(cols+1)])>>1) - dest[i];
				// The int cast truncates, so small values decay to 0.
				dest[i] = (int)(dest[i] * dampner);
				
				a ++;
			}
			
			b ++;
		}
		
	}
}
