/*
 * Builds a tube mesh along a chain of node transforms. GenerateTire joins each pair of
 * neighbouring nodes with a cubic curve sampled into rays, puts a ring of vertices around each
 * sample, and stitches the rings into triangles on this object's MeshFilter.
 */
using UnityEngine;
using System.Collections.Generic;

public class hovercraft_tire : MonoBehaviour {
	
	public List<Transform> nodes = new List<Transform>();
	private List<Ray> curve = new List<Ray>();

	public void ClearNodes(){
		nodes.Clear();
	}

	public void AddNode( Transform node ){
		nodes.Add(node);
	}

	/// <summary>
	/// Weight is 100 minus distance, floored at 0, so the nearest allowed node wins. Past 100 units
	/// every node weighs 0, and the first one in the list is taken. Returns null when no node is
	/// allowed.
	/// </summary>
	private Transform FindNextNode( Transform node, List<Transform> check_list, Transform end_n ){
		Transform best_w = null;
		float max_w = -1f;
		foreach( Transform n in nodes ){
			float dist = Vector3.Distance( n.position, node.position );
			float weight = Mathf.Max(0, 100f - dist);

			if( n != node && n != end_n && !check_list.Contains(n) && weight > max_w ){
				best_w = n;
				max_w = weight;
			}
		}
		return best_w;
	}

	public void GenerateTire() {
		// Needs at least two nodes to form a segment.
		if( nodes.Count < 2) return;
		
		curve.Clear();

		Transform prev_n = nodes[0];

		//
		//	Build curve
		//

		for( int i=1; i<nodes.Count; i++){
			// Control points sit half the node gap along each node's forward axis, outward from
			// the start node and backward into the end node.
			float dist = Vector3.Distance( prev_n.position, nodes[i].position ) * 0.5f;

			Vector3 n0 = prev_n.position;
			Vector3 n50 = prev_n.position + prev_n.forward * dist;
			Vector3 n100 = nodes[i].position + nodes[i].forward * -dist;
			Vector3 n1 = nodes[i].position;

			// Ray normalises its direction, so direction times the stored length below reproduces
			// each control-polygon edge.
			Ray r12 = new Ray( n0, n50 - n0 );
			Ray r23 = new Ray( n50, n100 - n50 );
			Ray r34 = new Ray( n100, n1 - n100 );

			float r12_length = (n50-n0).magnitude;
			float r23_length = (n100-n50).magnitude;
			float r34_length = (n1-n100).magnitude;

			// One sample per 0.2 units of gap. A gap of 1 gives 5 samples at 0, 0.2, 0.4, 0.6 and
			// 0.8; the end point comes from the next segment's first sample or from the final ray.
			int iterations = (int)Mathf.Ceil( Mathf.Max(1, Vector3.Distance( prev_n.position, nodes[i].position ) / 0.2f) );

			float roff=0;
			while(roff<1f){
				
				Vector3 p1 = r12.origin + r12.direction * r12_length * roff;
				Vector3 p2 = r23.origin + r23.direction * r23_length * roff;
				Vector3 p3 = r34.origin + r34.direction * r34_length * roff;

				Ray r1 = new Ray( p1, p2 - p1 );
				Ray r2 = new Ray( p2, p3 - p2 );

				float r1_length = (p2-p1).magnitude;
				float r2_length = (p3-p2).magnitude;

				// Repeated interpolation at the same fraction gives the point on the cubic curve,
				// and r's direction gives the tangent there.
				Vector3 pn = r1.origin + r1.direction * r1_length * roff;
				Vector3 pn2 = r2.origin + r2.direction * r2_length * roff;

				Ray r = new Ray( pn, pn2 - pn );
				float dist2 = (pn2-pn).magnitude;

				Vector3 pfinal = r.origin + r.direction * dist2 * roff;

				curve.Add( new Ray( pfinal, r.direction.normalized ) );
				roff+= 1f/(iterations);
			}

			prev_n = nodes[i];
		}

		Transform last_node = nodes[nodes.Count-1];
		// Closes the curve at the last node, facing along its forward axis.
		curve.Add( new Ray( last_node.position, last_node.forward ) );

		//
		//	Build mesh
		//

		float size = 0.6f;
		int nbt = 8;
		
		Vector3[] nodes_v = new Vector3[curve.Count*nbt];
		Vector3[] node_normals = new Vector3[curve.Count*nbt];

		int ind=0;
		for( int i=0; i<curve.Count; i++){
			float offset = 0;
			for( int j=0; j<nbt; j++ ){
				// Each ring has 8 vertices, 45 degrees apart, at radius 0.3 around the curve
				// point, in the plane facing the tangent.
				Matrix4x4 matrix = Matrix4x4.TRS ( Vector3.zero, Quaternion.Euler(0f,0f,offset), Vector3.one );
				Vector3 hmm = matrix.MultiplyVector( new Vector3(size*.5f,0,0) );
				
				Matrix4x4 matrix2 = Matrix4x4.TRS ( curve[i].origin, Quaternion.LookRotation(curve[i].direction), Vector3.one );
				Vector3 point_r = matrix2.MultiplyPoint3x4( hmm );

				// Normals point straight out from the curve centre.
				node_normals[ind] = (point_r - curve[i].origin).normalized;

				// Vertices are stored in this object's local space because the mesh is drawn
				// relative to its transform.
				Vector3 fr = transform.InverseTransformPoint( point_r );

				nodes_v[ind] = fr;
				
				offset+=360f/nbt;
				ind++;
			}
		}
		
		Vector2[] uvs = new Vector2[nodes_v.Length];
		for( int i=0; i<nodes_v.Length; i++){
			uvs[i] = new Vector2( 0 ,1);
		}
		
		//Triangles*
		List<int> tri_indices = new List<int>();
		
		// Seam triangle between the first ring's first and last vertices and the second ring.
		tri_indices.Add(0);
		tri_indices.Add(nbt);
		tri_indices.Add(nbt-1);

		// The bound keeps i+nbt+1 at most the last index. Each step pairs vertex i and i+1 with
		// the vertices one ring later, so quads run across ring boundaries too.
		for( int i=0; i<nodes_v.Length-(nbt+1); i++){
			tri_indices.Add(i);
			tri_indices.Add(i+1);
			tri_indices.Add(i+nbt);
			
			tri_indices.Add(i+nbt+1);
			tri_indices.Add(i+nbt);
			tri_indices.Add(i+1);
		}

		// Matching seam triangle at the last ring.
		tri_indices.Add ( nodes_v.Length-1 );
		tri_indices.Add ( nodes_v.Length-1-nbt );
		tri_indices.Add ( nodes_v.Length-1-nbt+1 );
		
		int[] triangles = new int[tri_indices.Count];
		for(int i=0; i<tri_indices.Count; i++){
			triangles[i] = tri_indices[i];
		}
		
		//Build mesh*
		Mesh newMesh = new Mesh();
		this.GetComponent<MeshFilter>().mesh = newMesh;
		
		newMesh.vertices = nodes_v;
		newMesh.uv = uvs;
		newMesh.triangles = triangles;
		newMesh.normals = node_normals;

		curve.Clear();
		tri_indices.Clear();
	}
}
