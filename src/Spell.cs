/// <summary>
/// Holds only a protected spell id for derived classes to use.
/// </summary>
public class Spell
{
    protected int spellId;
}
