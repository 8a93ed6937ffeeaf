// How a defence that can switch modes is set to attack.
public enum AttackState
{
	SINGLE
}
