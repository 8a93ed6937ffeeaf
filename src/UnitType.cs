// Unit type numbers by hero name.
public enum UnitType
{
	Queen = 15
}
