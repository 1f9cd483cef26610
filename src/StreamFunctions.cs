/// <summary>
/// Declares a class that has no members of any kind.
/// </summary>
class StreamFunctions
{
}
