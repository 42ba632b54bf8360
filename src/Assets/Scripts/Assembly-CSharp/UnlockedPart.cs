/*
 * Plain data record: a part name, a count and a newly-found flag.
 */
using UnityEngine;

public class UnlockedPart
{
	public string part_name;
	public int part_count;
	public bool newly_found;
	
	public UnlockedPart()
	{
	}
}
