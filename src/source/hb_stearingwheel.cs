/*
 * Turns the wheel around its local Z axis by the negated steer axis times max_stear_angle while
 * its seat has input active, and syncs that angle over the network.
 */
using UnityEngine;

public class hb_stearingwheel : MonoBehaviour {

	private float stear_angle;

	public float max_stear_angle=30;

	//input controles
	private Transform input_controler;
	private int steer_input=-1;
  	private bool use_input=false;

  	private eInput input;

// Use this for initialization
	void Start () {
  		gameObject.AddComponent<finder_hb>();
  		input=GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();
	}
	
	public void OnNetworkViewAdded () {
		networkView.observed=this;
	}

  public void SetInputControler(Transform ic){
    input_controler=ic;
  }
  public void ActivateInput(Transform seat){
    if(input_controler==seat){
      use_input=true;
    }
  }
  public void DeactivateInput(Transform seat){
    if(input_controler==seat){
      use_input=false;
    }
  }
  public void SetInputFor(string inp, string input_for){
    switch(input_for){
      case "steer_input":
        steer_input=input.FindButtonIndex(inp);
        break;
    }
  }

	// Update is called once per frame
	void Update () {
		if(input_controler!=null && use_input){
			// Example: an axis value of 0.5 with a maximum of 30 gives -15 degrees. While input is
			// inactive, the last angle, or one received from the network, is kept and reapplied.
			stear_angle=-input.GetAxis(steer_input)*max_stear_angle;
		}
			
		transform.localEulerAngles=new Vector3(0,0,stear_angle);
	}
	
	/// <summary>
	/// The owner writes stear_angle and other peers replace theirs with it; Update then applies the
	/// received angle.
	/// </summary>
	void OnSerializeNetworkView (BitStream stream) {
		float push=0;
		if(stream.isWriting){
			push=stear_angle;
			stream.Serialize(ref push);
		}else{//reading
			stream.Serialize(ref push);
			stear_angle=push;
		}
	}
}
