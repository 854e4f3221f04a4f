namespace RighteousAxe
{
	//This class defines all possible legal higher indices for multiplayer mode.
	public enum LogicalGamerIndex
	{
		One	  = 0,
		Two   = 1,
		Three = 2,
		Four  = 3
	}
}
