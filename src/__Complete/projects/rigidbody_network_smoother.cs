/*
 * Smooths a networked rigidbody on peers that do not own it. The owner writes position, velocity,
 * rotation and its send time at each serialization, and receivers push these into a ten-slot
 * history with the newest entry first. On a non-owner, FixedUpdate replays that history through
 * RunPath, interpolating pose and velocity on a local clock counted from the first received send
 * time. When ownership flips, the next received packet starts a fresh history.
 */
using UnityEngine;



public class rigidbody_network_smoother : MonoBehaviour 
{
	
	public Vector3 velocity;
	public Rigidbody target_rigidbody;
		
	/// <summary>
	/// Last seen value of networkView.isMine, compared each FixedUpdate to detect an ownership
	/// change.
	/// </summary>
	bool owner;
	bool new_path = true;
	public NetworkPath path = new NetworkPath();
	
	
	
	
	public class NetworkPath
	{
		public class NetworkNode
		{
			public Vector3 p;
			public Vector3 v;
			public Quaternion r;
			public float t; // time
		}
		
		
		public float path_ownercreatetime;
		public float path_life;
		
		/// <summary>
		/// Index 0 holds the newest node; slots stay null until enough packets arrive.
		/// </summary>
		public NetworkNode[] nodes = new NetworkNode[10];
		public Vector3 pos;
		public Quaternion rot;
		public Vector3 velo;
		
		public void RunPath(Transform body)
		{
			// Playback waits until four nodes exist, because AddNode fills slots from index 0
			// upward.
			if(nodes[3] != null)
			{
				path_life += Time.deltaTime;
				// The clock advances by frame time and is then pulled 20% toward the fourth-newest
				// node's age, so it trails about three packets behind. Example: nodes[3] is 0.5
				// after the base time, the clock is 0.4, and dt is 0.02; 0.42 then lerps to 0.436.
				path_life = Mathf.Lerp(path_life,nodes[3].t - path_ownercreatetime, .2f);
				// Pose is written directly to the body, but velo is only stored and is not
				// applied.
				body.rigidbody.position = GetPathPosition(path_life);
				body.rigidbody.rotation = GetPathRotation(path_life);
				velo = GetPathVelocity(path_life);
			}
			
		}
		
		/// <summary>
		/// Nodes run newest first, so a is the later time of a pair and b the earlier. When life
		/// lies in [b, a) it lerps from the older node to the newer one: with b=0.4, a=0.5 and
		/// life=0.43, t is 0.3. The oldest and newest nodes are also tracked for the fallbacks
		/// below.
		/// </summary>
		Vector3 GetPathPosition(float life)
		{
			float lastime = 999999;
			float firsttime = 0;
			
			int lowindex= 0;
			int firstindex= 0;
			
			for(int i=1; i<nodes.Length; i++)
			{
				if(nodes[i] != null && nodes[i-1] != null)
				{
					if(nodes[i].t < lastime) 
					{lowindex = i; lastime = nodes[i].t;}
					
					if(nodes[i-1].t < lastime) 
					{lowindex = i-1; lastime = nodes[i-1].t;}
					
					if(nodes[i].t > firsttime)
					{firstindex = i; firsttime = nodes[i].t;}
					
					if(nodes[i-1].t > firsttime) 
					{firstindex = i-1; firsttime = nodes[i-1].t;}
					
					float a = nodes[i-1].t-path_ownercreatetime;
					float b = nodes[i].t-path_ownercreatetime;
						
					if(life >= b && life < a)
					{
						float t = (life-b) / (a-b);
						
						return Vector3.Lerp(nodes[i].p,nodes[i-1].p,t);
					}
					
				}
			}
			
			// life isnt in the scape of this nodes
			// check if we are catching up
			if(life < lastime - path_ownercreatetime)
			{
				Debug.Log("catchup");
				return nodes[lowindex].p;
			}
			// check if we are going to fast
			if(life > firsttime - path_ownercreatetime)
			{
				Debug.Log ("slowdown");
				return nodes[firstindex].p;
			}
			// Reached when life equals the newest age exactly, because each interval excludes its
			// upper end.
			Debug.Log ("fubar: " + life + " H:" + firsttime + " L:" + lastime);
			return nodes[0].p;

		}
		/// <summary>
		/// Uses the same search as GetPathPosition, with Quaternion.Lerp applied to rotations.
		/// </summary>
		Quaternion GetPathRotation(float life)
		{
			float lastime = 999999;
			float firsttime = 0;
			int lowindex= 0;
			int firstindex= 0;
			
			for(int i=1; i<nodes.Length; i++)
			{
				if(nodes[i] != null && nodes[i-1] != null)
				{
					if(nodes[i].t < lastime) 
					{lowindex = i; lastime = nodes[i].t;}
					
					if(nodes[i-1].t < lastime) 
					{lowindex = i-1; lastime = nodes[i-1].t;}
					
					if(nodes[i].t > firsttime)
					{firstindex = i; firsttime = nodes[i].t;}
					
					if(nodes[i-1].t > firsttime) 
					{firstindex = i-1; firsttime = nodes[i-1].t;}
					
					float a = nodes[i-1].t-path_ownercreatetime;
					float b = nodes[i].t-path_ownercreatetime;
						
					if(life >= b && life < a)
					{
						float t = (life-b) / (a-b);
						return Quaternion.Lerp(nodes[i].r,nodes[i-1].r,t);
					}
					
				}
			}
			
			// life isnt in the scape of this nodes
			// check if we are catching up
			if(life < lastime - path_ownercreatetime)
			{
				return nodes[lowindex].r;
			}
			// check if we are going to fast
			if(life > firsttime - path_ownercreatetime)
			{
				return nodes[firstindex].r;
			}
			return nodes[0].r;
		}
		
		/// <summary>
		/// Uses the same search again, for velocities.
		/// </summary>
		Vector3 GetPathVelocity(float life)
		{
			float lastime = 999999;
			float firsttime = 0;
			
			int lowindex= 0;
			int firstindex= 0;
			
			for(int i=1; i<nodes.Length; i++)
			{
				if(nodes[i] != null && nodes[i-1] != null)
				{
					if(nodes[i].t < lastime) 
					{lowindex = i; lastime = nodes[i].t;}
					
					if(nodes[i-1].t < lastime) 
					{lowindex = i-1; lastime = nodes[i-1].t;}
					
					if(nodes[i].t > firsttime)
					{firstindex = i; firsttime = nodes[i].t;}
					
					if(nodes[i-1].t > firsttime) 
					{firstindex = i-1; firsttime = nodes[i-1].t;}
					
					
					
					float a = nodes[i-1].t-path_ownercreatetime;
					float b = nodes[i].t-path_ownercreatetime;
						
					if(life >= b && life < a)
					{
						
						
						
						
						float t = (life-b) / (a-b);
	
						return Vector3.Lerp(nodes[i].v,nodes[i-1].v,t);
					}
					
				}
			}

			// life isnt in the scape of this nodes
			// check if we are catching up
			if(life < lastime - path_ownercreatetime)
			{
				return nodes[lowindex].v;
			}
			// check if we are going to fast
			if(life > firsttime - path_ownercreatetime)
			{
				return nodes[firstindex].v;
			}
			return nodes[0].v;
		}
		
		public void AddNode(Vector3 p, Vector3 v, Quaternion r, float t)
		{
			NetworkNode node = new NetworkNode();
			node.p = p;
			node.v = v;
			node.r = r;
			node.t = t;
				
			
			// Shifts every node one slot older, dropping the one in the last slot.
			for(int i=nodes.Length-1; i>0; i--)
			{
				nodes[i] = nodes[i-1];
			}
			nodes[0] = node;
		}
		
		public void DebugPath()
		{
			for(int i=1;i<nodes.Length; i++)
			{
				if(nodes[i] != null && nodes[i-1] != null)
				Debug.DrawLine(nodes[i].p,nodes[i-1].p);
			}
		}
		
	}
	
	
	
	
	
	void Start () 
	{
		// Starts as the opposite of isMine, so the first FixedUpdate sees a change and sets
		// isKinematic.
		owner = !networkView.isMine;
	}
	
	void FixedUpdate () 
	{
		// game object is set to transfer between clients
		if(networkView.isMine != owner)
		{
			new_path = true;
			owner = networkView.isMine;
			// want to set the owner/client up for those who dont own right now
			if(!owner)
			{
				// Kinematic, so physics does not fight the poses that RunPath writes.
				rigidbody.isKinematic = true;
			}
			if(owner)
			{
				rigidbody.isKinematic = false;
			}
		}
		
		if(!owner)
		{
			path.RunPath(transform);
			velocity = path.velo;
		}else{
			velocity = rigidbody.velocity;
		}
	}
	

	
	/// <summary>
	/// Both branches must serialize the same fields in the same order.
	/// </summary>
	void OnSerializeNetworkView(BitStream stream)
	{
		Vector3 position = Vector3.zero;
		Vector3 velocity = Vector3.zero;
		Quaternion rotation = Quaternion.identity;
		float time = 0;
		
		if(stream.isWriting)
		{
			Rigidbody body = rigidbody;
			// When set, target_rigidbody replaces this object's body as the source of the sent
			// state.
			if(target_rigidbody != null)
			{
				body = target_rigidbody;
			}
			
			position = body.position;
			velocity = body.velocity;
			rotation = body.rotation;
			// Sender clock; receivers only use it relative to the path's base time.
			time = Time.time;
			
			stream.Serialize(ref position);
			stream.Serialize(ref velocity);
			stream.Serialize(ref rotation);
			stream.Serialize(ref time);
		}else{
			stream.Serialize(ref position);
			stream.Serialize(ref velocity);
			stream.Serialize(ref rotation);
			stream.Serialize(ref time);
			
			// The first packet after start or an ownership change resets the history and its base
			// time.
			if(new_path)
			{
				path = new NetworkPath();
				path.path_ownercreatetime = time;
				new_path = false;
				
			}
			
			path.AddNode(position,velocity,rotation,time);
		}
	}
}
