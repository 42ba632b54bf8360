/*
 * A shield segment that breaks when damaged and calls GameDone on the invasion controller if
 * final.
 */
using UnityEngine;

public class tria_shield_target : MonoBehaviour 
{
	public bool final;
	
	public Transform invasion_controler;
	
	public Transform shield_snap_prefab;
	
	public void Damage()
	{
		// When networked, only the server acts, sending ShieldDie with this object's name through
		// the parent's network view. Offline, the break happens locally.
		if (Network.isClient || Network.isServer) 
		{
			if (Network.isServer)
				transform.parent.networkView.RPC("ShieldDie", RPCMode.All, gameObject.name);
		}
		else 
		{
			if (final)
				invasion_controler.SendMessage("GameDone");
			
			Instantiate(shield_snap_prefab, transform.position, transform.rotation);
			Destroy(gameObject);
		}
		
	}
	
	public void NetShieldDie()
	{
		if (final)
			invasion_controler.SendMessage("GameDone");
		
		Instantiate(shield_snap_prefab, transform.position, transform.rotation);
		Destroy(gameObject);
	}
}
