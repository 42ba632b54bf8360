/*
 * Walks a hierarchy of constellation children, each holding star children. Once a second,
 * SlowUpdate activates only the stars more than 500 units above this object. Convert and Save are
 * not called from Start: Convert rewrites star angles, and Save writes them to text files in the
 * streaming assets folder.
 */
using UnityEngine;
using System.Collections;

using System.IO;

public class starmap_controler : MonoBehaviour {

	public float star_dist = 2000.0f;

	public float scale_fac = 10.0f;

	void Start () {

		StartCoroutine(SlowUpdate());

	}

	void Convert(){

		foreach(Transform con in transform){

			foreach(Transform star in con){

				Vector3 star_ang = star.localEulerAngles;

				// Stars with a z rotation above 170 get x mirrored and then shifted down by 97.5
				// degrees, others shifted up; for example, x 30 becomes 330, then 232.5 or 427.5.
				if(star_ang.z > 180-10){

					star_ang.x = 360.0f-star_ang.x;
					star_ang.x = star_ang.x-(90.0f+7.5f);

				} else {

					star_ang.x = 360.0f-star_ang.x;
					star_ang.x = star_ang.x+(90.0f+7.5f);

				}

				star_ang.y = 360.0f-star_ang.y;
				star.localEulerAngles = star_ang;

			}

		}

	}

	void Save(){

 		StreamWriter writer = new StreamWriter(Application.streamingAssetsPath+"/starmap_coords2.txt");
 
		foreach(Transform con in transform){

			foreach(Transform star in con){

				Vector3 ang = star.eulerAngles;
				Vector3 local_ang = star.localEulerAngles;
				// Writes one line per star: the constellation name, then world and local Euler
				// angles.
				writer.WriteLine(con.gameObject.name+"/ global["+ang.x.ToString()+","+ang.y.ToString()+","+ang.z.ToString()+"] local["+local_ang.x.ToString()+","+local_ang.y.ToString()+","+local_ang.z.ToString()+"]");

			}

		}

		writer.Close();

 		// The second file holds each star's forward direction instead of its angles.
 		StreamWriter writer2 = new StreamWriter(Application.streamingAssetsPath+"/starmap_coords_afgerond2.txt");
 
		foreach(Transform con in transform){

			foreach(Transform star in con){

				Vector3 ang = star.forward;
				writer2.WriteLine(con.gameObject.name+"/ global["+ang.x.ToString()+","+ang.y.ToString()+","+ang.z.ToString()+"]");

			}

		}

		writer2.Close();

	}

	private IEnumerator SlowUpdate(){

		Vector3 this_pos = transform.position;

		foreach(Transform constelation in transform){

			foreach(Transform star in constelation){

				Vector3 star_pos = star.position;

				// A star exactly 500 units above stays inactive; the check reruns every second.
				if(star_pos.y > this_pos.y+500.0f){
					star.gameObject.SetActive( true );
				} else {
					star.gameObject.SetActive( false );
				}

			}

		}

		yield return new WaitForSeconds(1.0f);

		StartCoroutine(SlowUpdate());

	}

}
