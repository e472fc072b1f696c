/// <summary>
/// Marks what a hit can come from (an action or a missile), passed to Damage as the parryable.
/// </summary>
public interface IParryable
{
}
