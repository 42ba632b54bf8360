/// <summary>
/// Data-only records: a part name with cost, unlock and inned amounts for each of orbs a, b and c,
/// and a vehicle's Bodie array.
/// </summary>
public class BuyablePart
{
	public string part_name;
	public int orb_a_cost;
	public int orb_b_cost;
	public int orb_c_cost;
	public int orb_a_unlock;
	public int orb_b_unlock;
	public int orb_c_unlock;
	public int orb_a_inned;
	public int orb_b_inned;
	public int orb_c_inned;

	public BuyablePart()
	{
	}
}

public class Vehicle
{
	public Bodie[] bodie_list;
	
	public Vehicle()
{
}



}
