/*
 * Read-only wrapper around an int that only the assembly can create.
 */
namespace ProtoBuf
{
	public struct SubItemToken
	{
		internal readonly int value;
		internal SubItemToken(int value)
		{
			this.value = value;
		}
	}
}
